// Stand-in for the restaurant's web service (Service1.svc), which can't be had here: what the app
// posted (codes, clients, addresses, points, orders, payments, bookings, complaints, tokens), kept in
// memory and, with --state FILE, in that file after every change.
using Newtonsoft.Json;

namespace CalneLor.Server;

public class Client_Verification { public int ClientID, CountryID, VerficationCode; public string? Mobile; }
public class Client_Info
{
    public long ClientID; public string? ClientNameF, ClientNameL, Phone, Mail, Password;
    public DateTime BirthDate; public int CountryID; public bool IsActive; public decimal Point;
}
public class Client_Address
{
    public long ClientAddressID, ClientID, AddressID;
    public string? AddressName, AddressNameF, AddressNameL, Area, Street, Building, Flat, Floor, AddressText, ContactName, Phone1, Gps_X, Gps_Y;
    public bool IsDefault; public int BranchID; public decimal DeliveryFees, Free_Order_Amt;

    /// <summary>A copy carrying the area's names, fee, free-delivery amount and branch.</summary>
    public Client_Address With(Area a)
    {
        var c = (Client_Address)MemberwiseClone();
        (c.AddressNameF, c.AddressNameL, c.DeliveryFees, c.Free_Order_Amt, c.BranchID) = (a.AddressNameF, a.AddressNameL, a.DeliveryFees, a.Free_Order_Amt, a.BranchID);
        return c;
    }
}
public class Client_Point { public long ClientID; public string? PointTypeID; public decimal Points; public DateTime TS, ExpiryDate; }
/// <summary>A voucher the client redeemed; OrderID is the order that used it, 0 while unused.</summary>
public class Voucher_client { public long VoucherID, ClientID, PointAmount, OrderID; public DateTime TS; }
public class Order_H
{
    public long OrderID, ClientID, ClientAddressID, PromoID, VoucherID; public string? OrderNo, AddressText, Notes;
    public DateTime OrderDate, DeliveryDate; public int StatusID, OrderType, DeliveryType, PaymentType, PaymentID; public int? BranchID;
    public decimal OrderAmount, OrderFees, PromoDiscount, VoucherDiscount;
}
public class Order_D { public long OrderID, OrderDID, ItemID, OptionID; public decimal ItemPrice, ItemSPrice; public int Qty; public string? ItemName, Note; }
public class Order_D_Additional { public long OrderID, OrderDID, ItemID; public int Properties_HID, Properties_DID; public decimal Additional_Price; }
public class Order_Post { public Order_H OderHObj = new(); public List<Order_D> OderDObj = new(); public List<Order_D_Additional> OderDAObj = new(); }
/// <summary>The time an order reached a status.</summary>
public class Order_StatusTracking { public long OrderID; public int StatusID; public DateTime TransDate; }
public class ApiPaymentRequest
{
    public long ClientID; public decimal Amount; public long AddressID;
    public string? AddressNameF, AddressName, AddressText, Street, Area, email, ClientName, paymentIDRes, SymbolF, Short_CountryName;
    public int PaymentID;
}
public class Payment { public ApiPaymentRequest Request = new(); public bool Paid; }
public class Booking_Info
{
    public long BookingID, ClientID; public int SeatCount, StatusID, TransUserID, BranchID; public bool IsSmoking;
    public DateTime BookingDate, TS; public string? TransUserName, Comment;
}
public class Complaint_Trans { public long ComplaintID, ClientID, OrderID; public string? ComplaintTitle, ComplaintDesc, Image; public DateTime TS; }
public class Client_Token { public long ClientID; public string? FcmTokens, DevicePlatform; }

public class State
{
    public Dictionary<string, long> Seq = new();
    public List<Client_Verification> Verifications = new();
    public List<Client_Info> Clients = new();
    public List<Client_Address> Addresses = new();
    public List<Client_Point> Points = new();
    public List<Voucher_client> Vouchers = new();
    public List<Order_H> Orders = new();
    public List<Order_D> OrderLines = new();
    public List<Order_D_Additional> OrderOptions = new();
    public List<Order_StatusTracking> Tracking = new();
    public List<Payment> Payments = new();
    public List<Booking_Info> Bookings = new();
    public List<Complaint_Trans> Complaints = new();
    public List<Client_Token> Tokens = new();

    /// <summary>Next id of a kind: start for the first one, then one more each time.</summary>
    public long Next(string kind, long start) => Seq[kind] = Seq.TryGetValue(kind, out var last) ? last + 1 : start;

    /// <summary>Order points less redeemed points less expired order points.</summary>
    public decimal Balance(long client)
    {
        var clientPoints = Points.Where(x => x.ClientID == client).ToList();
        return clientPoints.Where(x => x.PointTypeID == "2").Sum(x => x.Points)
            - (clientPoints.Where(x => x.PointTypeID == "7").Sum(x => x.Points) + clientPoints.Where(x => x.ExpiryDate < DateTime.Now && x.PointTypeID == "2").Sum(x => x.Points));
    }
}

/// <summary>The shipped data and the state, under one lock.</summary>
public sealed class Store
{
    public static readonly JsonSerializerSettings Json = new() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
    public static readonly List<Store> Open = new();
    readonly object gate = new();
    readonly string? statePath;
    readonly State state;
    public Data Data { get; }

    public Store(string dataPath, string? statePath)
    {
        Data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataPath))!;
        this.statePath = statePath;
        state = statePath != null && File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath), Json)! : new State();
        lock (Open) Open.Add(this);
    }

    public T Read<T>(Func<State, T> f) { lock (gate) return f(state); }

    public T Write<T>(Func<State, T> f)
    {
        lock (gate)
        {
            var result = f(state);
            if (statePath != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath))!);
                File.WriteAllText(statePath + ".tmp", JsonConvert.SerializeObject(state, Formatting.Indented, Json));
                File.Move(statePath + ".tmp", statePath, true);
            }
            return result;
        }
    }
}

/// <summary>The card gateway: nothing over HTTP pays; a test hosting the service calls MarkPaid.</summary>
public static class PaymentGateway
{
    public static void MarkPaid(string paymentIDRes)
    {
        Store[] stores;
        lock (Store.Open) stores = Store.Open.ToArray();
        foreach (var store in stores)
            store.Write(s => { s.Payments.Where(p => p.Request.paymentIDRes == paymentIDRes).ToList().ForEach(p => p.Paid = true); return 0; });
    }
}
