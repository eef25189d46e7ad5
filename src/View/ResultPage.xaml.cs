/*
 * Builds the result view for one analysed container from the JSON kept in Settings.AnalyseResults.
 * The constructor deserializes the stored list and picks each entry whose ContainerName followed
 * by Date equals the button id it was given. For each match it appends to resultStack a user and
 * container caption, a framed summary with the overall category and trash level, a column header
 * strip, and one row per image with its picture and category. Category letters A to D map to
 * colours, and anything else is drawn black. Images are read from local app storage, and a label
 * with the file name takes the picture's place when a file cannot be read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using TrashAnalyzer.Model;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultPage : ContentPage
    {
        /// <summary>
        /// The button id must equal the container name and date joined with no separator: for a
        /// name "Box7" and a date that prints as "X", the id is "Box7X". Every matching entry
        /// appends its own block, so a duplicate shows twice, and no match leaves the page empty.
        /// </summary>
        public ResultPage(string buttonId)
        {
            InitializeComponent();

            List<CottonCategoryModel> AllContainers = JsonConvert.DeserializeObject<List<CottonCategoryModel>>(Settings.AnalyseResults);
            foreach (CottonCategoryModel container in AllContainers)
            {
                if (buttonId == (container.ContainerName + container.Date))
                {
                    Color wholeCategoryColor;
                    // The overall letter sets the colour of the large summary letter: A
                    // green-yellow, B yellow, C orange, D the dark red also used for the frame
                    // border, and anything else black.
                    switch (container.wholeCategory)
                    {
                        case "A":
                            wholeCategoryColor = Color.GreenYellow;
                            break;
                        case "B":
                            wholeCategoryColor = Color.Yellow;
                            break;
                        case "C":
                            wholeCategoryColor = Color.Orange;
                            break;
                        case "D":
                            wholeCategoryColor = Color.FromHex("C30E1A");
                            break;
                        default:
                            wholeCategoryColor = Color.Black;
                            break;
                    }

                    Label UserInfo = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("282828"),
                        TextDecorations = TextDecorations.Underline,
                        Text = "User:" + container.user + "\nContainer name: " + container.ContainerName +"\nDate: " + container.Date
                    };
                    resultStack.Children.Add(UserInfo);

                    // Summary grid: a 150-unit row over a 50-unit row, in two equal columns. The
                    // caption spans both rows on the left. The right column holds the large
                    // letter, bottom-aligned, above the trash level, top-aligned, so the two meet
                    // at the row boundary.
                    Grid AverageResultGrid = new Grid();
                    AverageResultGrid.BackgroundColor = Color.FromHex("9b9b9b");
                    AverageResultGrid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(150, GridUnitType.Absolute)
                    });
                    AverageResultGrid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(50, GridUnitType.Absolute)
                    });
                    AverageResultGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    AverageResultGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    AverageResultGrid.RowSpacing = 0;

                    // This is the header strip above the per-photo rows. Its two equal columns
                    // line up with the image and category columns of each imageResultGrid.
                    Grid ColumnHeaderGrid = new Grid();
                    ColumnHeaderGrid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(50, GridUnitType.Absolute)
                    });
                    ColumnHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    ColumnHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    // This sets the summary grid's spacing again; ColumnHeaderGrid keeps the
                    // default row spacing, which has no effect because it has only one row.
                    AverageResultGrid.RowSpacing = 0;

                    Label CottonCategoryLabel = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromHex("282828"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = "Cotton Category"
                    };
                    Label cottonCategoryValueLabel = new Label()
                    {
                        FontSize = 80,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = wholeCategoryColor,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.End,
                        Text = container.wholeCategory
                    };

                    Label trashLevelLabel = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromHex("282828"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        Text = container.TrashLevel
                    };

                    Label imageHeaderLabel = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        Text = "Image",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor= Color.White,
                        BackgroundColor = Color.FromHex("282828"),
                    };

                    Label categoryHeaderLabel = new Label()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        Text = "Category",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.White,
                        BackgroundColor = Color.FromHex("282828"),
                    };

                    // Children.Add takes the column first, then the row, so (1, 1) puts the trash
                    // level in the right column of the bottom row.
                    AverageResultGrid.Children.Add(CottonCategoryLabel, 0, 0);
                    Grid.SetRowSpan(CottonCategoryLabel, 2);
                    AverageResultGrid.Children.Add(cottonCategoryValueLabel, 1, 0);
                    AverageResultGrid.Children.Add(trashLevelLabel, 1, 1);
                    ColumnHeaderGrid.Children.Add(imageHeaderLabel, 0, 0);
                    ColumnHeaderGrid.Children.Add(categoryHeaderLabel, 1, 0);
                    // The frame has no padding, so the grey grid fills it right up to the red
                    // border.
                    Frame averageResultFrame = new Frame
                    {
                        BorderColor = Color.FromHex("C30E1A"),
                        Content = AverageResultGrid,
                        Padding = new Thickness(0, 0, 0, 0)
                    };

                    // The order of these adds sets the vertical order: caption, summary frame,
                    // header strip, then the per-image rows added below.
                    resultStack.Children.Add(averageResultFrame);
                    resultStack.Children.Add(ColumnHeaderGrid);
                    
                    // Each image gets its own row grid. The switch reuses wholeCategoryColor,
                    // which no longer affects the summary letter, since Color is a value type and
                    // that label already holds its own copy.
                    foreach (ImageCategoryModel category in container.imageCategories)
                    {
                        string cottonCategoryMeaning = string.Empty;
                        // A to D also give the trash percentage band shown under the letter; for
                        // example, C shows "3.0% - 4.5%". Any other value leaves the band empty
                        // and the letter black.
                        switch (category.cottonCategory)
                        {
                            case "A":
                                cottonCategoryMeaning = "0% - 1.5%";
                                wholeCategoryColor = Color.GreenYellow;
                                break;
                            case "B":
                                cottonCategoryMeaning = "1.5% - 3.0%";
                                wholeCategoryColor = Color.Yellow;
                                break;
                            case "C":
                                cottonCategoryMeaning = "3.0% - 4.5%";
                                wholeCategoryColor = Color.Orange;
                                break;
                            case "D":
                                cottonCategoryMeaning = ">4.5% ";
                                wholeCategoryColor = Color.FromHex("C30E1A");
                                break;
                            default:
                                wholeCategoryColor = Color.Black;
                                break;
                        }
                        // Row grid: 70 plus 30 units high, in two equal columns that match the
                        // header strip. The image spans both rows on the left.
                        Grid imageResultGrid = new Grid();
                        imageResultGrid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(70, GridUnitType.Absolute)
                        });
                        imageResultGrid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(30, GridUnitType.Absolute)
                        });
                        imageResultGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        imageResultGrid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        string imagePath = string.Empty;
                        // Files are looked up by name in LocalApplicationData on UWP and in
                        // MyDocuments elsewhere. If category.image is already a rooted path,
                        // Path.Combine returns it unchanged.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.UWP:
                                imagePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), category.image);
                                break;
                            default:
                                imagePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), category.image);
                                break;
                        }

                        try
                        {
                            // The whole file is read up front. The lambda wraps the same byte
                            // array in a new MemoryStream each time the image source is opened, so
                            // the view can load it again after a stream has been consumed.
                            var bytes = File.ReadAllBytes(imagePath);
                            Image cottonImage = new Image
                            {
                                Source = ImageSource.FromStream(() => new MemoryStream(bytes))
                            };
                            imageResultGrid.Children.Add(cottonImage, 0, 0);
                            Grid.SetRowSpan(cottonImage, 2);
                        }
                        catch (Exception)
                        {
                            // Any exception from reading the file, such as a missing file, shows
                            // the image name in red in place of the picture, spanning the same two
                            // rows.
                            Label nonImageLabel = new Label()
                            {
                                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.FromHex("C30E1A"),
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                Text = category.image
                            };
                            imageResultGrid.Children.Add(nonImageLabel, 0, 0);
                            Grid.SetRowSpan(nonImageLabel, 2);
                        }

                        Label trashCategoryRangeLabel = new Label()
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.FromHex("282828"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Start,
                            Text = cottonCategoryMeaning
                        };

                        // The letter sits bottom-aligned in the top row and its band top-aligned
                        // in the bottom row, mirroring the summary layout.
                        Label trashCategory = new Label()
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = wholeCategoryColor,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.End,
                            Text = category.cottonCategory
                        };
                        
                        imageResultGrid.Children.Add(trashCategory, 1, 0);
                        imageResultGrid.Children.Add(trashCategoryRangeLabel, 1, 1);
                        resultStack.Children.Add(imageResultGrid);
                    }
                }
            }
        }
    }
}
