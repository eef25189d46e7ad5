/*
 * Fetches cotton detail records with an access token and raises change notifications so bound
 * views refresh when the list is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TrashAnalyzer.Model;
using TrashAnalyzer.Services;
using Xamarin.Forms;

namespace TrashAnalyzer.ViewModel
{
    public class CottonDetailsViewModel : INotifyPropertyChanged
    {
        public string AccessToken { get; set; }

        private List<CottonDetailsResponseModel> _cottonDetails;

        public List<CottonDetailsResponseModel> CottonDetails
        {
            get { return _cottonDetails; }
            set
            {
                _cottonDetails = value;
                // Only assigning a new list notifies; changing items inside the existing list
                // raises no event.
                OnPropertyChanged("CottonDetails");
            }
        }

        ApiServices apiServices = new ApiServices();

        /// <summary>
        /// A new Command is built on every read of this property, and it reads AccessToken when
        /// run, so set the token before executing it.
        /// </summary>
        public ICommand GetCottonDetails => new Command(async () => 
        {
            CottonDetails = await apiServices.GetCottonDetailsAsync(AccessToken);
        });

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
