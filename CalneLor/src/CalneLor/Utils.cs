/*
 * Shared helpers and app-wide static state: price rounding and formatting by language, a country
 * lookup by IP, and JSON GET and POST helpers over one shared HttpClient. GetAsync and PostAsync
 * throw an Exception whose message is the response body on any non-success status, so calling
 * pages catch it and show it. The Order_D, Order_D_Additional and Order_H properties are static,
 * so every reader sees the same instances.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CalneLor
{
    public class Utils
    {
        /// <summary>
        /// Values of App.lang.
        /// </summary>
        public enum Lang { English = 1, Arabic = 2 }

        /// <summary>
        /// Loyalty record types that RedeemPage reads, numbered as PointType: Point for points
        /// earned by orders, Adjustment for redemptions.
        /// </summary>
        public enum TypePoint { Point = PointType.Order, Adjustment = PointType.Redeemed }

        public static readonly string _WebApi = Constants.URL;

        /// <summary>
        /// One client is reused by GetAsync and PostAsync for every request; its default headers
        /// are not changed in this class.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// This serializer uses default settings and only GetAsync uses it, so GET results do not
        /// get the date setting below.
        /// </summary>
        private static JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// PostAsync uses these settings both to write the request and to read the reply, so dates
        /// are written in the "/Date(ms)/" form.
        /// </summary>
        public static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };

        public static ObservableCollection<Order_D> OderDObj { get; set; } = new ObservableCollection<Order_D>();

        public static ObservableCollection<Order_D_Additional> OderDAObj { get; set; } = new ObservableCollection<Order_D_Additional>();

        public static Order_H OderH { get; set; } = new Order_H();

        public static string ImgServ { get; internal set; } = "https://images.example/";

        public static int width { get; set; }

        public static int height { get; set; }

        public static decimal RoundPrice(decimal Price)
        {
            // Half-way values round away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35,
            // where the default banker's rounding would give 2.34.
            return Math.Round(Price, 2, MidpointRounding.AwayFromZero);
        }

        public static string Price(decimal Price)
        {
            Price = Math.Round(Price, 2, MidpointRounding.AwayFromZero);
            // App.lang 1 appends SymbolF and any other value appends SymbolL, after two spaces;
            // for example, 3.456 rounds to 3.46 and shows as "3.46  " plus the symbol.
            return string.Format(App.lang == 1 ? "{0}  " + App._Country.SymbolF : "{0}  " + App._Country.SymbolL, Price);
        }

        // country code of the user from the public ip lookup service, "JO" when unknown
        public static async Task<string> GetUserCountryByIpAsync()
        {
            try
            {
                // A new client is made on every call, apart from the shared one, so the headers
                // set here reach only this lookup; it is disposed when the call ends.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/535.1 (KHTML, like Gecko) Chrome/14.0.835.202 Safari/535.1");
                using (var response = await client.GetAsync("https://ipapi.co/json/"))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Any non-success status falls back to "JO", and so does any exception,
                        // through the catch below.
                        await response.Content.ReadAsStringAsync();
                        return "JO";
                    }
                    var json = await response.Content.ReadAsStringAsync();
                    // A null result from deserializing makes the property access throw, and the
                    // catch turns that into "JO" as well.
                    return JsonConvert.DeserializeObject<Models.LocationInfo>(json).country_code;
                }
            }
            catch (Exception)
            {
                return "JO";
            }
        }

        public static async Task<T> GetAsync<T>(string uri, string token = "")
        {
            // On a non-success status the whole response body becomes the exception message.
            using (var response = await _httpClient.GetAsync(uri))
            {
                if (!response.IsSuccessStatusCode)
                    throw new Exception(await response.Content.ReadAsStringAsync());

                // The body is read as a stream straight into the serializer, without first
                // building the whole JSON string.
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    return _serializer.Deserialize<T>(jsonReader);
                }
            }
        }

        public static async Task<TResult> PostAsync<TResult>(string uri, object data, string token = "", string header = "")
        {
            var content = new StringContent(JsonConvert.SerializeObject(data, _serializerSettings));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // The body is the data serialized with _serializerSettings and marked as
            // application/json.
            var response = await _httpClient.PostAsync(uri, content);
            if (!response.IsSuccessStatusCode)
                throw new Exception(await response.Content.ReadAsStringAsync());

            var serialized = await response.Content.ReadAsStringAsync();
            // The reply is deserialized on a thread-pool thread, which keeps the parse off the
            // calling thread, such as the UI thread.
            return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
        }
    }
}
