/*
 * Checks login and sign-up input, and sends a photo to the API for a quality verdict that sets the
 * colour of that photo's Frame. IsGoodImage uses shared lists as flags: it clears tapped[0] while
 * the request runs, and sets tapped[0] and isDone[isDoneIndex] when it finishes, whether the check
 * succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using Xamarin.Forms;

namespace TrashAnalyzer.Services
{
    class CheckServices
    {
        public bool AreDetailsValid(string email, string password)
        {
            // Null, empty and whitespace-only values all count as missing.
            return (!string.IsNullOrWhiteSpace(email) && !string.IsNullOrWhiteSpace(password));
        }

        public bool AreDetailsValid(string email, string password, string confirmPassword)
        {
            // The check fails on a password and confirmation that differ, even when both are
            // filled; == compares them ordinally and case-sensitively.
            return (!string.IsNullOrWhiteSpace(email) && !string.IsNullOrWhiteSpace(password)
                    && !string.IsNullOrWhiteSpace(confirmPassword) && password == confirmPassword);
        }

        public async Task IsGoodImage(Tuple<string, StreamContent, Frame> tuple, List<bool> tapped, List<bool> isDone, int isDoneIndex)
        {
            tapped[0] = false;
            var apiServices = new ApiServices();
            try
            {
                var details = await apiServices.CheckImageQuality(tuple,Settings.AccessToken);
                // Only State is read from the response. Any value other than exactly "Bad",
                // including null, paints the frame green-yellow.
                string state = JsonConvert.DeserializeObject<ImageStateModel>(JToken.Parse(details).ToString()).State;
                if (state == "Bad")
                {
                    tuple.Item3.BackgroundColor = Color.FromHex("C30E1A");
                    tuple.Item3.BorderColor = Color.White;
                }
                else
                {
                    tuple.Item3.BackgroundColor = Color.GreenYellow;
                    tuple.Item3.BorderColor = Color.White;
                }
                tapped[0] = true;
                // isDoneIndex must already exist in isDone or this throws.
                isDone[isDoneIndex] = true;
            }
            catch(Exception e)
            {
                // The flags are restored before rethrowing, so a failed check still unblocks taps
                // and marks the photo done.
                tapped[0] = true;
                isDone[isDoneIndex] = true;
                throw e;
            }
        }
    }
}
