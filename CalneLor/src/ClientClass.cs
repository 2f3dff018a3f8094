/*
 * Describes the client records exchanged with the service as JSON through Newtonsoft: profile,
 * texted-code request, device push token, loyalty entry, saved address and complaint. Client_Info
 * and Client_Address raise PropertyChanged from every setter so bound views refresh, while the
 * other four classes are plain auto-property records with no notification. Client_Address also
 * offers JsonIgnore display properties that are computed from its stored fields and App.lang on
 * each read and left out of the JSON.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using CalneLor;

/// <summary>
/// Client profile as the service stores it; the app keeps it as JSON under "ClientInfo".
/// </summary>
public class Client_Info : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields: assigning one directly changes the value without raising PropertyChanged, so
    /// bindings would keep showing the old value.
    /// </summary>
    private Int64 _ClientID;
    private String _ClientNameF;
    private String _ClientNameL;
    private String _Phone;
    private String _Mail;
    private String _Password;
    private DateTime _BirthDate;
    private Int32 _CountryID;
    private bool _IsActive;
    private Decimal _Point;

    /// <summary>
    /// With no subscriber the null-conditional call below does nothing, so properties can be set,
    /// for example by the JSON reader, before any view binds.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills propertyName with the calling setter's property name, so ClientNameF
    /// = "x" raises PropertyChanged with "ClientNameF" without a string literal that could drift
    /// from the name.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Each setter stores the value before notifying, so handlers already read the new one; the
    /// event fires on every assignment, even when the value is unchanged.
    /// </summary>
    public Int64 ClientID { get { return _ClientID; } set { _ClientID = value; OnPropertyChanged(); } }
    public String ClientNameF { get { return _ClientNameF; } set { _ClientNameF = value; OnPropertyChanged(); } }
    public String ClientNameL { get { return _ClientNameL; } set { _ClientNameL = value; OnPropertyChanged(); } }
    public String Phone { get { return _Phone; } set { _Phone = value; OnPropertyChanged(); } }
    public String Mail { get { return _Mail; } set { _Mail = value; OnPropertyChanged(); } }
    public String Password { get { return _Password; } set { _Password = value; OnPropertyChanged(); } }
    /// <summary>
    /// Not nullable: if the JSON omits it, the value stays DateTime.MinValue rather than null.
    /// </summary>
    public DateTime BirthDate { get { return _BirthDate; } set { _BirthDate = value; OnPropertyChanged(); } }
    public Int32 CountryID { get { return _CountryID; } set { _CountryID = value; OnPropertyChanged(); } }
    public bool IsActive { get { return _IsActive; } set { _IsActive = value; OnPropertyChanged(); } }
    /// <summary>
    /// Decimal keeps fractional amounts exact, e.g. 0.1 + 0.2 sums to exactly 0.3, where a double
    /// would not.
    /// </summary>
    public Decimal Point { get { return _Point; } set { _Point = value; OnPropertyChanged(); } }
}

/// <summary>
/// Texted-code request: Mobile and CountryID ask for a code, ClientID (the verification id) and
/// VerficationCode check it.
/// </summary>
public class Client_Verification
{
    /// <summary>
    /// Int32 here, narrower than the Int64 ClientID of the other classes in this file.
    /// </summary>
    public Int32 ClientID { get; set; }
    public String Mobile { get; set; }
    public Int32 CountryID { get; set; }
    public Int32 VerficationCode { get; set; }
}

/// <summary>
/// Push token of a client's device.
/// </summary>
public class Client_Token
{
    public Int64 ClientID { get; set; }
    public String FcmTokens { get; set; }
    public String DevicePlatform { get; set; }
}

/// <summary>
/// One loyalty record; PointTypeID holds a PointType number as text.
/// </summary>
public class Client_Point
{
    public String PointTypeID { get; set; }
    public Decimal Points { get; set; }
    public DateTime TS { get; set; }
    public DateTime ExpiryDate { get; set; }
}

/// <summary>
/// Saved delivery address of a client. AddressID is the area; its names, fee, free-delivery
/// amount and branch come back from the service with the address.
/// </summary>
public class Client_Address : INotifyPropertyChanged
{
    /// <summary>
    /// Same notifying pattern as Client_Info, over twenty fields; a new one needs a backing field
    /// plus a setter that calls OnPropertyChanged.
    /// </summary>
    private Int64 _ClientAddressID;
    private Int64 _ClientID;
    private Int64 _AddressID;
    private String _AddressName;
    private String _AddressNameF;
    private String _AddressNameL;
    private String _Area;
    private String _Street;
    private String _Building;
    private String _Flat;
    private String _Floor;
    private String _AddressText;
    private String _ContactName;
    private String _Phone1;
    /// <summary>
    /// Gps_X and Gps_Y are kept as text, not numbers; nothing in this class parses them.
    /// </summary>
    private String _Gps_X;
    private String _Gps_Y;
    private bool _IsDefault;
    private Int32 _BranchID;
    private Decimal _DeliveryFees;
    private Decimal _Free_Order_Amt;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 ClientAddressID { get { return _ClientAddressID; } set { _ClientAddressID = value; OnPropertyChanged(); } }
    public Int64 ClientID { get { return _ClientID; } set { _ClientID = value; OnPropertyChanged(); } }
    public Int64 AddressID { get { return _AddressID; } set { _AddressID = value; OnPropertyChanged(); } }
    /// <summary>
    /// AddressNameF is shown when App.lang is 1 and AddressNameL otherwise (see BindStreetName),
    /// while AddressName is the client's own label.
    /// </summary>
    public String AddressName { get { return _AddressName; } set { _AddressName = value; OnPropertyChanged(); } }
    public String AddressNameF { get { return _AddressNameF; } set { _AddressNameF = value; OnPropertyChanged(); } }
    public String AddressNameL { get { return _AddressNameL; } set { _AddressNameL = value; OnPropertyChanged(); } }
    public String Area { get { return _Area; } set { _Area = value; OnPropertyChanged(); } }
    public String Street { get { return _Street; } set { _Street = value; OnPropertyChanged(); } }
    public String Building { get { return _Building; } set { _Building = value; OnPropertyChanged(); } }
    public String Flat { get { return _Flat; } set { _Flat = value; OnPropertyChanged(); } }
    public String Floor { get { return _Floor; } set { _Floor = value; OnPropertyChanged(); } }
    public String AddressText { get { return _AddressText; } set { _AddressText = value; OnPropertyChanged(); } }
    public String ContactName { get { return _ContactName; } set { _ContactName = value; OnPropertyChanged(); } }
    public String Phone1 { get { return _Phone1; } set { _Phone1 = value; OnPropertyChanged(); } }
    public String Gps_X { get { return _Gps_X; } set { _Gps_X = value; OnPropertyChanged(); } }
    public String Gps_Y { get { return _Gps_Y; } set { _Gps_Y = value; OnPropertyChanged(); } }
    public bool IsDefault { get { return _IsDefault; } set { _IsDefault = value; OnPropertyChanged(); } }
    public Int32 BranchID { get { return _BranchID; } set { _BranchID = value; OnPropertyChanged(); } }
    public Decimal DeliveryFees { get { return _DeliveryFees; } set { _DeliveryFees = value; OnPropertyChanged(); } }
    public Decimal Free_Order_Amt { get { return _Free_Order_Amt; } set { _Free_Order_Amt = value; OnPropertyChanged(); } }

    /// <summary>
    /// The nickname the client gave the address.
    /// </summary>
    [JsonIgnore]
    public string BindAddressName { get { return AddressName; } }

    /// <summary>
    /// Area in the app's language, then street and building.
    /// </summary>
    [JsonIgnore]
    public string BindStreetName { get { return string.Format("{0} - {1} - {2}", App.lang == 1 ? AddressNameF : AddressNameL, Street, Building); } }
}

/// <summary>
/// Complaint sent from the feedback page; Image is a base64 picture or empty.
/// </summary>
public class Complaint_Trans
{
    public Int64 ClientID { get; set; }
    public Int64 OrderID { get; set; }
    public String ComplaintTitle { get; set; }
    public String ComplaintDesc { get; set; }
    public String Image { get; set; }
}
