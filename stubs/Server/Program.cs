// Stand-in for the restaurant's web service (Service1.svc) and its card payment page, which can't be
// had here: every operation the app calls, computed from data.json and from what the app posted.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 --state phone-storage/server-state.json
using System.Globalization;
using System.Net;
using Newtonsoft.Json;

namespace CalneLor.Server;

public static class ServiceHost
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The service with all its routes, bound where --urls says, keeping its state in --state (if given).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var store = new Store(Path.Combine(AppContext.BaseDirectory, "data.json"), builder.Configuration["state"]);
        var app = builder.Build();
        MapService(app.MapGroup("/Service1.svc"), store);
        MapPaymentPage(app, store);
        return app;
    }

    static IResult Json(object? o) => Results.Text(JsonConvert.SerializeObject(o, Store.Json), "application/json; charset=utf-8");

    /// <summary>The posted JSON, or null when there is none or it does not parse.</summary>
    static async Task<T?> Body<T>(HttpRequest r) where T : class
    {
        using var reader = new StreamReader(r.Body);
        try { return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync()); }
        catch (JsonException) { return null; }
    }

    static object Item(Item i) => new { i.ItemID, i.CategoryID, i.ClassID, i.ItemNameF, i.ItemNameL, i.DescriptionF, i.DescriptionL, i.ItemPrice, i.ItemOldPrice, i.ImgObj };

    static (DateTime From, DateTime To) Hours(Branch b) => (DateTime.Today + b.Opens, DateTime.Today + b.Closes);

    static void MapService(RouteGroupBuilder api, Store db)
    {
        var d = db.Data;
        IResult Read(Func<State, object?> f) => db.Read(s => Json(f(s)));
        IResult Write(Func<State, object?> f) => db.Write(s => Json(f(s)));
        void Post<T>(string op, Func<State, T, object?> f) where T : class => api.MapPost("/" + op, async (HttpRequest r) =>
            await Body<T>(r) is { } body ? Write(s => f(s, body)) : Results.Text("JSON body expected", statusCode: 400));
        OrderStatus Status(int id) => d.Statuses.First(x => x.StatusID == id);
        void AddPoints(State s, long client, string type, decimal points, DateTime now)
            => s.Points.Add(new Client_Point { ClientID = client, PointTypeID = type, Points = points, TS = now, ExpiryDate = now.AddYears(1) });
        object MyOrder(State s, Order_H h) => new
        {
            h.OrderID, h.ClientID, h.OrderNo, h.OrderDate, h.StatusID, h.DeliveryDate, h.OrderType, h.AddressText, h.Notes, h.OrderAmount,
            OrderTax = 0m, h.OrderFees, h.PromoDiscount, h.VoucherDiscount, Status(h.StatusID).StatusNameL, Status(h.StatusID).StatusNameF,
            Mobile = s.Clients.FirstOrDefault(c => c.ClientID == h.ClientID)?.Phone,
            lstDetails = s.OrderLines.Where(l => l.OrderID == h.OrderID).Select(l => new
            {
                l.OrderID, l.OrderDID, l.ItemID, l.ItemPrice, l.Qty, ItemCode = l.ItemID.ToString(),
                d.Items.FirstOrDefault(i => i.ItemID == l.ItemID)?.ItemNameL, d.Items.FirstOrDefault(i => i.ItemID == l.ItemID)?.ItemNameF
            })
        };
        IEnumerable<object> Orders(State s, long client, int belowStatus)
            => s.Orders.Where(h => h.ClientID == client && h.StatusID < belowStatus).OrderByDescending(h => h.OrderID).Select(h => MyOrder(s, h));

        // Sign in and profile
        api.MapGet("/Get_Country", () => Json(d.Countries));
        Post<Client_Verification>("Add_Client_Verification", (s, v) =>
        {
            v.ClientID = (int)s.Next("verification", 1);
            v.VerficationCode = Random.Shared.Next(10000, 100000);
            s.Verifications.Add(v);
            Console.WriteLine($"SMS to {v.Mobile}: your CalneLor code is {v.VerficationCode}");
            Console.Out.Flush();
            return v.ClientID;
        });
        // A code texted again later to the same number (the app's resend keeps the first id) counts too.
        Post<Client_Verification>("Update_Client_Verification", (s, v) =>
            s.Verifications.FirstOrDefault(x => x.ClientID == v.ClientID) is { } first
            && s.Verifications.Any(x => x.ClientID >= first.ClientID && x.Mobile == first.Mobile && x.VerficationCode == v.VerficationCode) ? 1 : 0);
        api.MapGet("/Get_Client_Info/{phone}/{n}", (string phone) => Read(s => s.Clients.FirstOrDefault(c => c.Phone == phone)));
        Post<Client_Info>("ADD_Client_Info", (s, c) =>
        {
            c.ClientID = s.Next("client", 1);
            s.Clients.Add(c);
            AddPoints(s, c.ClientID, "1", d.RegistrationPoints, DateTime.Now);
            return c.ClientID;
        });
        Post<Client_Info>("Update_Client_Info", (s, c) =>
        {
            var i = s.Clients.FindIndex(x => x.ClientID == c.ClientID);
            if (i < 0 || !string.IsNullOrEmpty(c.Mail) && s.Clients.Any(x => x.ClientID != c.ClientID && string.Equals(x.Mail, c.Mail, StringComparison.OrdinalIgnoreCase)))
                return -1;
            s.Clients[i] = c;
            return 1;
        });
        api.MapGet("/Delete_ClientAccount/{id:long}", (long id) => Write(s => s.Clients.RemoveAll(c => c.ClientID == id) > 0 ? 1 : 0));
        Post<Client_Token>("Update_FCMToken", (s, t) =>
        {
            s.Tokens.RemoveAll(x => x.ClientID == t.ClientID);
            s.Tokens.Add(t);
            return t.ClientID;
        });

        // Menu
        api.MapGet("/Get_Item_Category/{country:int}", (int country) =>
            Json(d.Categories.Where(c => c.CountryID == country).Select(c => new { c.CategoryID, c.CategoryNameF, c.CategoryNameL, c.ImgUrl })));
        api.MapGet("/Get_Promotion_Banner/{country:int}", (int country) => Json(d.Banners.Where(b => b.CountryID == country)));
        api.MapGet("/Get_Recommended_Item/{country:int}", (int country) =>
            Json(d.Items.Where(i => i.Recommended && d.Categories.Any(c => c.CategoryID == i.CategoryID && c.CountryID == country)).Select(Item)));
        api.MapGet("/Get_Item_Info", () => Json(d.Items.Select(Item)));
        api.MapGet("/Get_Class_Properties/{classId:int}", (int classId) =>
        {
            var groups = d.Classes.FirstOrDefault(c => c.ClassID == classId)?.Groups ?? new();
            return Json(new
            {
                lstH = groups.Select(g => new { g.Properties_HID, ClassID = classId, g.Properties_DescL, g.Properties_DescF, g.Mandatory }),
                lstD = groups.SelectMany(g => g.Options.Select(o => new { g.Properties_HID, o.Properties_DID, o.PropertiesD_DescL, o.PropertiesD_DescF, o.Additional_Price, g.Mandatory }))
            });
        });

        // Addresses, areas, branches
        api.MapGet("/Get_Client_Address/{client:long}", (long client) => Read(s => s.Addresses.Where(a => a.ClientID == client)
            .Select(a => d.Areas.FirstOrDefault(x => x.AddressID == a.AddressID) is { } area ? a.With(area) : a)));
        Post<Client_Address>("ADD_Client_Address", (s, a) =>
        {
            a.ClientAddressID = s.Next("address", 1);
            if (a.IsDefault)
                s.Addresses.Where(x => x.ClientID == a.ClientID).ToList().ForEach(x => x.IsDefault = false);
            s.Addresses.Add(a);
            return a.ClientAddressID;
        });
        api.MapGet("/Get_All_Address_Info/{country:int}", (int country) => Json(d.Areas.Where(a => a.CountryID == country)
            .Select(a => new { a.AddressID, a.AddressNameL, a.AddressNameF, a.ParentID, a.DeliveryFees, a.IsActive })));
        api.MapGet("/Get_BranchByCountry/{country:int}", (int country) => Json(d.Branches.Where(b => b.CountryID == country).Select(b => new
        {
            b.BranchID, b.BranchNameL, b.BranchNameF, b.BranchShortName, b.Telephone1, b.Telephone2, b.Address1, b.Address2, b.ImagePath,
            b.Longitude, b.Latitude, FromOpenHour = Hours(b).From, ToOpenHour = Hours(b).To
        })));
        api.MapGet("/Get_BranchOpenHour/{branch:int}", (int branch) =>
            Json(d.Branches.Where(b => b.BranchID == branch).Select(b => new { FromOpenHour = Hours(b).From, ToOpenHour = Hours(b).To })));
        api.MapGet("/Get_RushHour", () => Json(d.RushHours));
        api.MapGet("/Get_Promo", () => Json(d.Notifications));

        // Loyalty
        api.MapGet("/Get_Voucher_info", () => Json(d.Vouchers));
        api.MapGet("/Get_Voucher_infoByClient/{client:long}", (long client) => Read(s => s.Vouchers.Where(v => v.ClientID == client && v.OrderID == 0)
            .Select(v => d.Vouchers.FirstOrDefault(x => x.VoucherID == v.VoucherID)).OfType<Voucher_info>()));
        Post<Voucher_client>("Add_Voucher_client", (s, v) =>
        {
            var voucher = d.Vouchers.FirstOrDefault(x => x.VoucherID == v.VoucherID);
            if (voucher == null || s.Balance(v.ClientID) < voucher.PointAmount)
                return -1L;
            var now = DateTime.Now;
            s.Vouchers.Add(new Voucher_client { VoucherID = voucher.VoucherID, ClientID = v.ClientID, PointAmount = voucher.PointAmount, TS = now });
            AddPoints(s, v.ClientID, "7", voucher.PointAmount, now);
            return 1L;
        });
        api.MapGet("/Get_Client_Point/{client:long}", (long client) =>
            Read(s => s.Points.Where(p => p.ClientID == client).Select(p => new { p.PointTypeID, p.Points, p.TS, p.ExpiryDate })));
        api.MapGet("/Get_PromoCode_info/{code}/{client}", (string code) =>
            Json(d.PromoCodes.Where(p => string.Equals(p.PromoCode, code, StringComparison.OrdinalIgnoreCase))));

        // Orders
        Post<Order_Post>("Add_ClientOrder", (s, o) =>
        {
            var h = o.OderHObj;
            h.OrderID = s.Next("order", 1001);
            h.OrderNo = $"ORD-{h.OrderID}";
            h.StatusID = 1;
            if (string.IsNullOrEmpty(h.AddressText))
                h.AddressText = s.Addresses.FirstOrDefault(a => a.ClientAddressID == h.ClientAddressID && a.ClientID == h.ClientID)?.AddressText ?? "";
            s.Orders.Add(h);
            var lineIds = new Dictionary<long, long>();
            foreach (var l in o.OderDObj ?? new())
            {
                lineIds[l.OrderDID] = s.Next("orderLine", 1);
                (l.OrderID, l.OrderDID) = (h.OrderID, lineIds[l.OrderDID]);
                s.OrderLines.Add(l);
            }
            foreach (var a in o.OderDAObj ?? new())
            {
                (a.OrderID, a.OrderDID) = (h.OrderID, lineIds.GetValueOrDefault(a.OrderDID, a.OrderDID));
                s.OrderOptions.Add(a);
            }
            var now = DateTime.Now;
            s.Tracking.Add(new Order_StatusTracking { OrderID = h.OrderID, StatusID = 1, TransDate = now });
            AddPoints(s, h.ClientID, "2", Math.Floor(Math.Max(0, h.OrderAmount - h.PromoDiscount - h.VoucherDiscount)) * d.PointsPerUnit, now);
            if (h.VoucherID != 0 && s.Vouchers.FirstOrDefault(v => v.ClientID == h.ClientID && v.VoucherID == h.VoucherID && v.OrderID == 0) is { } used)
                used.OrderID = h.OrderID;
            return h.OrderID;
        });
        api.MapGet("/Get_Order_ClientID/{client:long}", (long client) => Read(s => Orders(s, client, int.MaxValue)));
        api.MapGet("/Get_OrderTracking/{client:long}", (long client) => Read(s => Orders(s, client, 3)));
        api.MapGet("/Get_OrderTracking_Status/{order:long}", (long order) => Read(s => new[] { 1, 2, 3 }.Select(id =>
            s.Tracking.FirstOrDefault(t => t.OrderID == order && t.StatusID == id) is { } t
                ? new { t.OrderID, t.TransDate, t.StatusID, Status(id).StatusNameL, Status(id).StatusNameF }
                : new { OrderID = 0L, TransDate = default(DateTime), StatusID = id, Status(id).StatusNameL, Status(id).StatusNameF })));

        // Card payment: kept unpaid until PaymentGateway.MarkPaid
        Post<ApiPaymentRequest>("OpenPayment", (s, p) =>
        {
            p.PaymentID = (int)s.Next("payment", 1);
            p.paymentIDRes = Guid.NewGuid().ToString("N");
            s.Payments.Add(new Payment { Request = p });
            return p;
        });
        api.MapGet("/CheckPayment/{paymentIDRes}/{client:long}", (string paymentIDRes, long client) =>
            Read(s => s.Payments.Any(p => p.Paid && p.Request.paymentIDRes == paymentIDRes && p.Request.ClientID == client) ? 1 : 0));

        // Table booking and feedback
        Post<Booking_Info>("ADD_Booking_Info", (s, b) =>
        {
            (b.BookingID, b.TS) = (s.Next("booking", 1), DateTime.Now);
            s.Bookings.Add(b);
            return b.BookingID;
        });
        Post<Complaint_Trans>("ADD_Complaint_Trans", (s, c) =>
        {
            (c.ComplaintID, c.TS) = (s.Next("complaint", 1), DateTime.Now);
            s.Complaints.Add(c);
            return c.ComplaintID;
        });
    }

    /// <summary>The card gateway's page: Payment={paymentIDRes};{ClientName};{Amount}, and its closing address.</summary>
    static void MapPaymentPage(WebApplication app, Store db)
    {
        static IResult Html(string body, int status = 200) =>
            Results.Text($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Payment</title></head><body>{body}</body></html>", "text/html; charset=utf-8", null, status);
        app.MapGet("/ApiPay/Payment", (string? Payment) =>
        {
            var id = (Payment ?? "").Split(';')[0];
            var p = db.Read(s => s.Payments.FirstOrDefault(x => x.Request.paymentIDRes == id)?.Request);
            if (p == null)
                return Html("<p>Unknown payment.</p>", 404);
            return Html($"<h1>Card payment</h1><p>{WebUtility.HtmlEncode(p.ClientName)}</p><p>{p.Amount.ToString("0.000", CultureInfo.InvariantCulture)} {WebUtility.HtmlEncode(p.SymbolF)}</p>"
                + $"<a href=\"/ApiPay/Complete_url?Payment={WebUtility.UrlEncode(p.paymentIDRes)}\">Pay</a>");
        });
        app.MapGet("/ApiPay/Complete_url", () => Html("<p>The payment page is closed.</p>"));
    }
}
