/*
 * Promotion_Banner holds a banner's id, country, two name fields, linked item id and image path.
 * Every setter raises PropertyChanged for its own name. The read-only ImgSource turns the stored
 * path into a Xamarin.Forms image source: a remote URI under Utils.ImgServ when a path is present,
 * otherwise the bundled logo.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Xamarin.Forms;
using CalneLor;

public class Promotion_Banner : INotifyPropertyChanged
{
    private Int64 _BannerID;
    private Int32 _CountryID;
    private String _BannerNameL;
    private String _BannerNameF;
    private Int64 _ItemID;
    private String _ImgUrl;

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 BannerID
    {
        get
        {
            return _BannerID;
        }

        set
        {
            _BannerID = value;
            OnPropertyChanged();
        }
    }

    public Int32 CountryID
    {
        get
        {
            return _CountryID;
        }

        set
        {
            _CountryID = value;
            OnPropertyChanged();
        }
    }

    public String BannerNameL
    {
        get
        {
            return _BannerNameL;
        }

        set
        {
            _BannerNameL = value;
            OnPropertyChanged();
        }
    }

    public String BannerNameF
    {
        get
        {
            return _BannerNameF;
        }

        set
        {
            _BannerNameF = value;
            OnPropertyChanged();
        }
    }

    public Int64 ItemID
    {
        get
        {
            return _ItemID;
        }

        set
        {
            _ItemID = value;
            OnPropertyChanged();
        }
    }

    public String ImgUrl
    {
        get
        {
            return _ImgUrl;
        }

        set
        {
            _ImgUrl = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Left out of JSON, with no setter and no backing field; each read builds a new ImageSource
    /// from the current ImgUrl.
    /// </summary>
    [JsonIgnore]
    public ImageSource ImgSource
    {
        get
        {

            // Null, empty and "0" all select the local "img_logo.png". Any other value, such as
            // "~/b/1.jpg", has every "~" removed and becomes ImgServ + "/b/1.jpg". new Uri throws
            // UriFormatException when the joined text is not an absolute URI.
            if (!string.IsNullOrEmpty(ImgUrl) && ImgUrl != "0")
            {
                return ImageSource.FromUri(new Uri(Utils.ImgServ + ImgUrl.Replace("~", "")));
            }
            return ImageSource.FromFile("img_logo.png");
        }

    }
}
