/*
 * Wraps each HTTP call the app makes to its backend: registration, token login, an authorization
 * check, cotton details and fields, image upload and quality check, category analysis, blob
 * delete, analysis backup and answer feedback. Every method builds its own HttpClient and targets
 * a URL under IPAdress. Most methods add a bearer token, either passed in by the caller or read
 * from Settings.AccessToken, so the latter need a login that has already stored the token. Results
 * come back as a success flag, a deserialized model or the raw response body. The register, login,
 * insert, backup and feedback methods catch exceptions, while the rest let HTTP and parse errors
 * reach the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using Xamarin.Forms;

namespace TrashAnalyzer.Services
{
    public class ApiServices
    {
        /// <summary>
        /// Base address for every request: Settings.Host when it is not the empty string, otherwise
        /// the fixed default host. It is read again on each call, so a changed setting applies to
        /// the next request.
        /// </summary>
        private string IPAdress => Settings.Host != "" ? Settings.Host : "https://api.example";

        /// <summary>
        /// Posts the three values as a JSON body with no token. The result is true only for a 2xx
        /// status, and false for any other status or for an exception during the send, which is
        /// swallowed.
        /// </summary>
        public async Task<bool> RegisterAsync(string email, string password, string confirmPassword)
        {
            HttpClient client = new HttpClient();

            RegisterBindingModel model = new RegisterBindingModel
            {
                Email = email,
                Password = password,
                ConfirmPassword = confirmPassword
            };

            string json = JsonConvert.SerializeObject(model);

            try
            {
                HttpContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await client.PostAsync($"{IPAdress}/api/Account/Register", content);

                return response.IsSuccessStatusCode;

            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Asks the server about the given email with no token and returns the decoded body. The
        /// body must be a JSON string literal, since it is deserialized as string. A non-2xx status
        /// or a network error throws to the caller, as nothing here catches.
        /// </summary>
        public async Task<string> IsAuthorized(string username)
        {
            HttpClient client = new HttpClient();
            string usernameParameter = $"?email={ username}";

            var restUrl = new Uri($"{IPAdress}/api/Authorization" + usernameParameter);
            string response = await client.GetStringAsync(restUrl);
            string isUserAuthorized = JsonConvert.DeserializeObject<string>(response);


            return isUserAuthorized;

        }

        /// <summary>
        /// Sends an OAuth 2.0 password grant as a form-encoded body to the token endpoint. It
        /// returns a LoginResponseModel whose IsSuccess mirrors the HTTP status and whose
        /// AccessToken comes from the access_token field of the JSON reply.
        /// </summary>
        public async Task<LoginResponseModel> LoginAsync(string userName, string password)
        {
            var loginResponse = new LoginResponseModel();
            var keyValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("username", userName),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("grant_type", "password")
            };
            var request = new HttpRequestMessage(HttpMethod.Post, $"{IPAdress}/Token")
            {
                Content = new FormUrlEncodedContent(keyValues)
            };
            try
            {
                var client = new HttpClient();
                var response = await client.SendAsync(request);
                var responseString = await response.Content.ReadAsStringAsync();

                loginResponse.IsSuccess = response.IsSuccessStatusCode;

                // The body is parsed as JSON and assigned to a JObject. A reply without
                // access_token yields a null token, while a body that is not a JSON object throws
                // and falls to the catch below.
                var result = JsonConvert.DeserializeObject<dynamic>(responseString);
                JObject jresult = result;

                loginResponse.AccessToken = jresult.Value<string>("access_token");

                return loginResponse;
            }
            catch (Exception)
            {
                // Any exception, even one thrown after IsSuccess was set from a 2xx status, resets
                // the model to a failed login with no token.
                loginResponse.AccessToken = null;
                loginResponse.IsSuccess = false;

                return loginResponse;
            }
        }


        /// <summary>
        /// Gets the cotton details list with the caller's token in the client's default
        /// Authorization header. The JSON array is mapped to the model list, and a non-2xx status
        /// throws from GetStringAsync.
        /// </summary>
        public async Task<List<CottonDetailsResponseModel>> GetCottonDetailsAsync(string accessToken)
        {
            var client = new HttpClient()
            {
                DefaultRequestHeaders =
                {
                    Authorization = new AuthenticationHeaderValue("Bearer",accessToken)
                }
            };

            var restUrl = new Uri($"{IPAdress}/api/CottonDetails");
            var response = await client.GetStringAsync(restUrl);
            var result = JsonConvert.DeserializeObject<List<CottonDetailsResponseModel>>(response);

            return result;
        }

        /// <summary>
        /// Uploads all given images in one multipart POST, using Item1 as the part's file name and
        /// Item2 as its content. The Frame in Item3 plays no part here. Each part gets a fresh name
        /// of "file" followed by a new GUID, so no two parts share a name.
        /// </summary>
        public async Task<string> SendImageToBlobAsync(List<Tuple<string, StreamContent, Xamarin.Forms.Frame>> imagesToAnalyze,string accessToken)
        {
            MultipartFormDataContent mpfdContent = new MultipartFormDataContent();
          
            foreach (Tuple<string, StreamContent, Xamarin.Forms.Frame> imageToAnalyze in imagesToAnalyze)
            {
                mpfdContent.Add(imageToAnalyze.Item2, $"\"file{Guid.NewGuid().ToString()}\"", $"\"{imageToAnalyze.Item1}\"");
            }
            var client = new HttpClient();
            var restUrl = $"{IPAdress}/api/SaveToBlob";

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await client.PostAsync(restUrl, mpfdContent);
            // The response body is returned whatever the status code, so an error response's body
            // comes back just like a successful one.
            return await response.Content.ReadAsStringAsync();

        }

        /// <summary>
        /// Sends one image as a single multipart part to the image check endpoint and returns the
        /// raw body. The ten-minute timeout replaces HttpClient's 100-second default, and the catch
        /// passes every exception on to the caller.
        /// </summary>
        public async Task<string> CheckImageQuality(Tuple<string, StreamContent, Xamarin.Forms.Frame> imageToAnalyze,string accessToken)
        {
            MultipartFormDataContent mpfdContent = new MultipartFormDataContent
            {
                {imageToAnalyze.Item2, $"\"file{Guid.NewGuid().ToString()}\"", $"\"{imageToAnalyze.Item1}\"" }
            };
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(10.0);
            try {

                var restUrl = $"{IPAdress}/api/DLServices/ImageCheck";
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var response = await client.PostAsync(restUrl, mpfdContent);
                return await response.Content.ReadAsStringAsync();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Asks for the category of an uploaded container for one user. Both query values are
        /// URI-escaped, so a container name like "lot 1&amp;2" is sent as lot%201%262, and the JSON
        /// reply is mapped to one CottonCategoryModel. It uses the same ten-minute timeout as the
        /// image check.
        /// </summary>
        public async Task<CottonCategoryModel> GetCottonCategoryAsync(string accessToken,string containerName,string user)
        {
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(10.0);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            string containerNameParameter = $"?container={Uri.EscapeDataString(containerName)}";
            string usernameParameter = $"&user={Uri.EscapeDataString(user)}";

            var restUrl = new Uri($"{IPAdress}/api/DLServices/CottonCategory"+ containerNameParameter+usernameParameter);
            var response = await client.GetStringAsync(restUrl);
            var result = JsonConvert.DeserializeObject<CottonCategoryModel>(response);

            return result;

        }
        /// <summary>
        /// Deletes one blob by name with the caller's token. The response is not inspected, so a
        /// non-2xx status goes unreported, while a network failure still throws.
        /// </summary>
        public async Task DeleteImageAsync(string accessToken, string imageName)
        {
            HttpClient client = new HttpClient();

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            string blobParameter = $"?blob={Uri.EscapeDataString(imageName)}";
            var restUrl = $"{IPAdress}/api/Blob"+ blobParameter;

            var response = await client.DeleteAsync(restUrl);

        }

        /// <summary>
        /// This and the following methods take the token from Settings.AccessToken rather than a
        /// parameter, so they need a prior successful login. The three fields go in a JSON body,
        /// and the result is true only on a 2xx status, with exceptions swallowed as false.
        /// </summary>
        public async Task<bool> InsertCottonFields(string usrname, string supplier, string cottonType)
        {
            HttpClient client = new HttpClient();

            string accessToken = Settings.AccessToken;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);


            CottonFieldsInsertModel model = new CottonFieldsInsertModel
            {
                User = usrname,
                Supplier = supplier,
                CottonType = cottonType

            };

            string json = JsonConvert.SerializeObject(model);

            try
            {
                HttpContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await client.PostAsync($"{IPAdress}/api/CottonFields", content);

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
              
            }

            return false;
        }

        /// <summary>
        /// Reads the stored fields for one user, whose name is escaped in the query, and maps the
        /// JSON reply to a CottonFieldsGetModel. A non-2xx status throws.
        /// </summary>
        public async Task<CottonFieldsGetModel> GetCottonFields(string user)
        {
            HttpClient client = new HttpClient();
            string accessToken = Settings.AccessToken;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            string usernameParameter = $"?user={Uri.EscapeDataString(user)}";
            var restUrl = new Uri($"{IPAdress}/api/CottonFields" + usernameParameter);

            var response = await client.GetStringAsync(restUrl);
            var result = JsonConvert.DeserializeObject<CottonFieldsGetModel>(response);
            return result;
        }

        /// <summary>
        /// Uses the token from Settings and the escaped user name; a non-2xx status throws from
        /// GetStringAsync.
        /// </summary>
        public async Task<string> GetAnalysis(string user)
        {
            HttpClient client = new HttpClient();
            string accessToken = Settings.AccessToken;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            string usernameParameter = $"?user={Uri.EscapeDataString(user)}";

            var restUrl = new Uri($"{IPAdress}/api/BakckupAnalysis" + usernameParameter);
            // The raw body is returned without parsing: the analysis JSON saved earlier by
            // BackupAnalysis.
            return await client.GetStringAsync(restUrl);
        }

        /// <summary>
        /// Stores an analysis string for a user by posting it inside a JSON body to the same path
        /// GetAnalysis reads from. The string is serialized as a JSON string value. The result is
        /// true only on a 2xx status and false on an exception.
        /// </summary>
        public async Task<bool> BackupAnalysis(string username,string analysis)
        {
            HttpClient client = new HttpClient();

            string accessToken = Settings.AccessToken;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);


            BackupAnalysisInsertModel model = new BackupAnalysisInsertModel
            {
                Username = username,
                Analysis = analysis,
            };

            string json = JsonConvert.SerializeObject(model);

            try
            {
                HttpContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await client.PostAsync($"{IPAdress}/api/BakckupAnalysis", content);

                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Posts feedback built from the static CottonMessage fields plus the given trash level.
        /// The anonymous type takes its property names from those members, so the JSON keys are
        /// Email, Supplier, Country, CottonType, YearOfHarvest, Lot, TimeStamp and trashLevel.
        /// </summary>
        public async Task ImproveAnswerAsync(float trashLevel)
        {
            HttpClient client = new HttpClient();

            string accessToken = Settings.AccessToken;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var cottonMessage = new
            {
                CottonMessage.Email,
                CottonMessage.Supplier,
                CottonMessage.Country,
                CottonMessage.CottonType,
                CottonMessage.YearOfHarvest,
                CottonMessage.Lot,
                CottonMessage.TimeStamp,
                trashLevel
            };

            // Writes each value on its own line to the trace listeners before the send.
            Trace.WriteLine("\n" + cottonMessage.Email + "\n" + cottonMessage.Supplier + "\n" + cottonMessage.Country + "\n" + cottonMessage.CottonType + "\n" + cottonMessage.YearOfHarvest.ToString() + "\n" + cottonMessage.Lot + "\n" + cottonMessage.TimeStamp.ToString() + "\n" + trashLevel);

            string json = JsonConvert.SerializeObject(cottonMessage);

            try
            {
                HttpContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // The response is discarded and exceptions are swallowed, so the caller cannot
                // tell whether the feedback arrived.
                HttpResponseMessage response = await client.PostAsync($"{IPAdress}/api/ImproveAnswers", content);

            }
            catch (Exception)
            {

            }
        }
    }
}
