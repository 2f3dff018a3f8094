// Stand-in for the restaurant's web service (Service1.svc), which can't be had here: the shape of
// the restaurant's data that the service ships in data.json (menu, branches, areas, offers).
namespace CalneLor.Server;

public record Country(int CountryID, string PhoneCode, string NameL, string NameF, string SymbolF, string SymbolL,
    decimal Currency, bool IsDefault, string ImgPath, bool IsActive, string Short_CountryName,
    bool HasCash, bool HasCredit, bool HasCreditOnDelivery, bool HasDelivery, bool HasPickup);
public record Category(long CategoryID, int CountryID, string CategoryNameF, string CategoryNameL, string ImgUrl);
public record Item(long ItemID, long CategoryID, int ClassID, string ItemNameF, string ItemNameL, string DescriptionF,
    string DescriptionL, decimal ItemPrice, decimal ItemOldPrice, string ImgObj, bool Recommended);
public record OptionClass(int ClassID, List<OptionGroup> Groups);
public record OptionGroup(int Properties_HID, string Properties_DescL, string Properties_DescF, bool Mandatory, List<Option> Options);
public record Option(int Properties_DID, string PropertiesD_DescL, string PropertiesD_DescF, decimal Additional_Price);
public record Banner(long BannerID, int CountryID, string BannerNameL, string BannerNameF, long ItemID, string ImgUrl);
/// <summary>Opens and Closes are times of day; a branch closing before it opens closes after midnight.</summary>
public record Branch(int BranchID, int CountryID, string BranchNameL, string BranchNameF, string BranchShortName,
    string Telephone1, string Telephone2, string Address1, string Address2, string ImagePath,
    string Longitude, string Latitude, TimeSpan Opens, TimeSpan Closes);
/// <summary>Delivery area, served by BranchID, delivered free from Free_Order_Amt on.</summary>
public record Area(long AddressID, int CountryID, string AddressNameL, string AddressNameF, int ParentID,
    decimal DeliveryFees, bool IsActive, int BranchID, decimal Free_Order_Amt);
public record Voucher_info(long VoucherID, string VoucherNameL, string VoucherNameF, long PointAmount, int DiscountType, decimal DiscountAmount);
public record PromoCode_info(long PromoID, string PromoCode, int DiscountType, decimal DiscountAmount);
/// <summary>Notification, in the row shape the app reads it in (a Branch).</summary>
public record Notification(int BranchID, string BranchNameF, string BranchNameL);
public record RushHour(string DescriptionL, string DescriptionF);
public record OrderStatus(int StatusID, string StatusNameL, string StatusNameF);

/// <summary>RegistrationPoints: the sign-up gift; PointsPerUnit: points per whole currency unit ordered.</summary>
public record Data(List<Country> Countries, List<Category> Categories, List<Item> Items, List<OptionClass> Classes,
    List<Banner> Banners, List<Branch> Branches, List<Area> Areas, List<Voucher_info> Vouchers,
    List<PromoCode_info> PromoCodes, List<Notification> Notifications, List<RushHour> RushHours,
    List<OrderStatus> Statuses, decimal RegistrationPoints, int PointsPerUnit);
