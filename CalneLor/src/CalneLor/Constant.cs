/*
 * Gathers the service base address, a display title and the relative paths of the service's calls,
 * each under api/Values/. URL is read from the environment once, when the class is first
 * initialized, so changing the variable afterwards has no effect; if the variable is unset, the
 * built-in address is used.
 */
namespace CalneLor
{
    public static class Constants
    {
        /// <summary>
        /// Base address of the restaurant's service (Service1.svc); the CALNELOR_SERVICE_URL
        /// environment variable points it elsewhere.
        /// </summary>
        public static readonly string URL = System.Environment.GetEnvironmentVariable("CALNELOR_SERVICE_URL") ?? "https://ws.service.example/wsapp/Service1.svc";

        public const string MsgTitle = "Sample Bistro";
        /// <summary>
        /// Paths without placeholders are complete as written and carry no query values.
        /// </summary>
        public const string Add_Voucher_client = "api/Values/Add_Voucher_client";
        public const string Get_Flyer_info = "api/Values/Get_Flyer_info";
        public const string Get_Voucher_info = "api/Values/Get_Voucher_info";
        public const string Get_Voucher_infoByClient = "api/Values/Get_Voucher_infoByClient?ClientID={0}";
        /// <summary>
        /// Placeholders are filled in order: string.Format(Get_PromoCode_info, "ABC", 7) gives
        /// api/Values/Get_PromoCode_info?PromoCode=ABC&amp;ClientID=7.
        /// </summary>
        public const string Get_PromoCode_info = "api/Values/Get_PromoCode_info?PromoCode={0}&ClientID={1}";
        public const string Get_Class_Properties_D = "api/Values/Get_Class_Properties_D?ClassID={0}";
        public const string Get_Class_Properties = "api/Values/Get_Class_Properties?ClassID={0}";
        public const string Add_Client_Verification = "api/Values/Add_Client_Verification";
        public const string Update_Client_Verification = "api/Values/Update_Client_Verification";
        /// <summary>
        /// Paths with a single placeholder take one argument, the ID named in their query.
        /// </summary>
        public const string Get_Order_D_Rate = "api/Values/Get_Order_D_Rate?OrderID={0}";
        public const string Add_Booking_Info = "api/Values/Add_Booking_Info";
        public const string Add_Complaint_Trans = "api/Values/Add_Complaint_Trans";
        public const string Get_Complaint_TransClientID = "api/Values/Get_Complaint_TransClientID?ClientID={0}";
        public const string Get_Order_ClientID = "api/Values/Get_Order_ClientID?ClientID={0}";
        public const string Add_Suggestion_Trans = "api/Values/Add_Suggestion_Trans";
        public const string Add_Client_Address = "api/Values/Add_Client_Address";
    }
}
