using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using CalneLor;

/// <summary>
/// Menu category; the name follows App.lang.
/// </summary>
public class Item_Category
{
    public Int64 CategoryID { get; set; }
    public String CategoryNameF { get; set; }
    public String CategoryNameL { get; set; }
    public String ImgUrl { get; set; }

    [JsonIgnore]
    public string CategoryName { get { return App.lang == 1 ? CategoryNameF : CategoryNameL; } }

    /// <summary>
    /// A null, empty or "0" ImgUrl falls back to the app logo, as the banners do.
    /// </summary>
    [JsonIgnore]
    public ImageSource ImgSource
    {
        get
        {
            if (!string.IsNullOrEmpty(ImgUrl) && ImgUrl != "0")
                return ImageSource.FromUri(new Uri(Utils.ImgServ + ImgUrl.Replace("~", "")));
            return ImageSource.FromFile("img_logo.png");
        }
    }
}

/// <summary>
/// Dish of the menu. ClassID names its option groups (Get_Class_Properties); the Bind* texts
/// follow App.lang and the country's currency.
/// </summary>
public class Item_Info
{
    public Int64 ItemID { get; set; }
    public Int64 CategoryID { get; set; }
    public Int32 ClassID { get; set; }
    public String ItemNameF { get; set; }
    public String ItemNameL { get; set; }
    public String DescriptionF { get; set; }
    public String DescriptionL { get; set; }
    public Decimal ItemPrice { get; set; }
    public Decimal ItemOldPrice { get; set; }
    public String ImgObj { get; set; }

    [JsonIgnore]
    public ImageSource ImgSource
    {
        get
        {
            if (!string.IsNullOrEmpty(ImgObj) && ImgObj != "0")
                return ImageSource.FromUri(new Uri(Utils.ImgServ + ImgObj.Replace("~", "")));
            return ImageSource.FromFile("img_logo.png");
        }
    }

    [JsonIgnore]
    public string BindItemName { get { return App.lang == 1 ? ItemNameF : ItemNameL; } }
    [JsonIgnore]
    public string BindDescription { get { return App.lang == 1 ? DescriptionF : DescriptionL; } }
    [JsonIgnore]
    public string BindItemPrice { get { return Utils.Price(ItemPrice); } }
    [JsonIgnore]
    public string BindOldPrice { get { return Utils.Price(ItemOldPrice); } }
    /// <summary>
    /// The old price shows only when it is higher than the current one, as on the details page.
    /// </summary>
    [JsonIgnore]
    public bool BindOldPriceVisible { get { return ItemOldPrice > ItemPrice; } }
}
