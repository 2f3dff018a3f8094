/*
 * Plain data shapes for payment requests and responses, countries, flyers, location lookups and
 * promotions, mostly auto-properties with no logic. Two members derive their value on each read:
 * Country.Name picks a name by App.lang, and Flyer_info.ImgSource turns a stored path into an
 * image source. Only Promotions raises change notifications, so a bound view refreshes when its
 * fields are set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CalneLor.Models
{
    /// <summary>
    /// Flat request carrying client, amount, address and country fields; Newtonsoft.Json writes
    /// these property names, mixed casing included, unless settings change that.
    /// </summary>
    public class ApiPaymentRequest
    {
        public long ClientID { get; set; }
        public decimal Amount { get; set; }
        public long AddressID { get; set; }
        public string AddressNameF { get;set; }
        public string AddressName { get; set; }
        public string AddressText { get; set; }
        public string Street { get; set; }
        public string Area { get; set; }

        public string email { get; set; }
        public string ClientName { get; set; }
        public string paymentIDRes { get; set; }
        public string SymbolF { get; set; }
        public string Short_CountryName { get; set; }
        public int PaymentID { get; set; }
    }
    public class PaymentResponse
    {
        /// <summary>
        /// Amounts and totals are kept as strings, so reading a response does no number parsing.
        /// </summary>
        public string tran_ref { get; set; }
        public string tran_type { get; set; }
        public string cart_id { get; set; }
        public string cart_description { get; set; }
        public string cart_currency { get; set; }
        public string cart_amount { get; set; }
        public string tran_currency { get; set; }
        public string tran_total { get; set; }
        public string callback { get; set; }
        /// <summary>
        /// "return" is a C# keyword, so the attribute maps that JSON key onto return_url.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("return")]
        public string return_url { get; set; }
        public string redirect_url { get; set; }
        public int serviceId { get; set; }
        public int profileId { get; set; }
        public int merchantId { get; set; }
        public string trace { get; set; }
    }

    public class Country
    {
        public int CountryID { get; set; }
        public string PhoneCode { get; set; }
        public string NameL { get; set; }
        public string NameF { get; set; }
        public string SymbolF { get; set; }
        public string SymbolL { get; set; }
        public decimal Currency { get; set; }
        public bool IsDefault { get; set; }
        public string ImgPath { get; set; }
        public bool IsActive { get; set; }
        public string Short_CountryName { get; set; }
        /// <summary>
        /// Computed on each access: App.lang == 1 yields NameF and any other value yields NameL, so
        /// changing App.lang changes the result without reloading the country.
        /// </summary>
        public string Name
        {
            get
            {
                return App.lang == 1 ? NameF : NameL;
            }
        }
        public bool HasCash { get; set; }
        public bool HasCredit { get; set; }
        public bool HasCreditOnDelivery { get; set; }
        public bool HasDelivery { get; set; }
        public bool HasPickup { get; set; }
    }
    public class Flyer_info
    {
        public int FlyerID { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Built fresh on each read. A usable path has every "~" removed and is appended to
        /// Utils.ImgServ, so "~/img/a.png" becomes Utils.ImgServ + "/img/a.png"; new Uri throws if
        /// the joined text is not an absolute URI. Null, empty or the string "0" falls back to the
        /// bundled img_logo.png.
        /// </summary>
        public ImageSource ImgSource
        {
            get
            {
                if (!string.IsNullOrEmpty(ImageUrl) && ImageUrl!="0")
                    return ImageSource.FromUri(new Uri(Utils.ImgServ + ImageUrl.Replace("~", "")));
                else
                    return ImageSource.FromFile("img_logo.png");
            }
        }
    }
    /// <summary>
    /// Names are snake_case so Newtonsoft.Json matches the response keys; postal is typed object so
    /// any JSON type is accepted.
    /// </summary>
    public class LocationInfo
    {
        public string ip { get; set; }
        public string network { get; set; }
        public string version { get; set; }
        public string city { get; set; }
        public string region { get; set; }
        public string region_code { get; set; }
        public string country { get; set; }
        public string country_name { get; set; }
        public string country_code { get; set; }
        public string country_code_iso3 { get; set; }
        public string country_capital { get; set; }
        public string country_tld { get; set; }
        public string continent_code { get; set; }
        public bool in_eu { get; set; }
        public object postal { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string timezone { get; set; }
        public string utc_offset { get; set; }
        public string country_calling_code { get; set; }
        public string currency { get; set; }
        public string currency_name { get; set; }
        public string languages { get; set; }
        public double country_area { get; set; }
        public int country_population { get; set; }
        public string asn { get; set; }
        public string org { get; set; }
    }

    /// <summary>
    /// Each setter stores the value and raises PropertyChanged even when the new value equals the
    /// old one.
    /// </summary>
    class Promotions : INotifyPropertyChanged
    {
        private long _PromotionID;
        private string _PromotionNameL;
        private string _PromotionNameF;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass nothing; the
        /// null-conditional invoke skips raising when no one has subscribed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public long PromotionID
        {
            get { return _PromotionID; }
            set
            {
                _PromotionID = value;
                OnPropertyChanged();
            }
        }
        public string PromotionNameL
        {
            get { return _PromotionNameL; }
            set
            {
                _PromotionNameL = value;
                OnPropertyChanged();
            }
        }
        public string PromotionNameF
        {
            get { return _PromotionNameF; }
            set
            {
                _PromotionNameF = value;
                OnPropertyChanged();
            }
        }
    }
}
