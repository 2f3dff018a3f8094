using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalneLor.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace CalneLor.Tests
{
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Service> { }

    /// <summary>
    /// The service stand-in, run in the tests' own process on a free port; the app is pointed at
    /// it. Its console, where the texted codes go, is kept to be read.
    /// </summary>
    public sealed class Service : IAsyncLifetime
    {
        static readonly HttpClient http = new HttpClient();
        readonly StringWriter console = new StringWriter();
        WebApplication app;
        static int mobiles = Environment.ProcessId % 1000 * 1000;

        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            Console.SetOut(TextWriter.Synchronized(console));
            app = ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/Service1.svc";
            Environment.SetEnvironmentVariable("CALNELOR_SERVICE_URL", Url);
        }

        public Task DisposeAsync() => app.StopAsync();

        /// <summary>A mobile number no test used before.</summary>
        public static string NewMobile() => $"079{System.Threading.Interlocked.Increment(ref mobiles):0000000}";

        /// <summary>The last code texted to a mobile number, as the service's console shows it.</summary>
        public string CodeFor(string mobile) =>
            Regex.Matches(console.ToString(), $"SMS to {mobile}: your CalneLor code is (\\d{{5}})").Last().Groups[1].Value;

        public T Get<T>(string operation) => JsonConvert.DeserializeObject<T>(http.GetStringAsync($"{Url}/{operation}").Result);

        public T Post<T>(string operation, object body) =>
            JsonConvert.DeserializeObject<T>(http.PostAsync($"{Url}/{operation}", new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// A phone on which a new client of Jordan signed in earlier: the client is registered with
        /// the service and kept in the phone's storage, as sign-in leaves it.
        /// </summary>
        public PhoneHost SignedIn(out long clientId, string name = "Rana")
        {
            var mobile = NewMobile();
            var client = new { ClientNameF = name, ClientNameL = name, Phone = mobile, Mail = $"{mobile}@example.com", Password = "0", BirthDate = new DateTime(1990, 5, 1), CountryID = 1, IsActive = true };
            clientId = Post<long>("ADD_Client_Info", client);
            var storage = Directory.CreateTempSubdirectory("phone").FullName;
            var info = JsonConvert.SerializeObject(new { ClientID = clientId, client.ClientNameF, client.ClientNameL, client.Phone, client.Mail, client.Password, client.BirthDate, client.CountryID, client.IsActive, Point = 0 });
            File.WriteAllText(Path.Combine(storage, "PropertyStore.forms"), JsonConvert.SerializeObject(new { ClientInfo = info }));
            File.WriteAllText(Path.Combine(storage, "preferences.json"), JsonConvert.SerializeObject(new { CountryID = "1" }));
            var phone = new PhoneHost(storage);
            phone.WaitFor("Hello " + name);
            return phone;
        }
    }
}
