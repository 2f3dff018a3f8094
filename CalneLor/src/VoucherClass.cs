/*
 * Voucher_client pairs a voucher id with a client id and a point amount as plain auto-properties.
 * Voucher_info describes a voucher's two names, point amount, discount type and discount amount,
 * and raises PropertyChanged from each of its six setters so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// Plain data with no change notification, so bindings are not told when these values change.
/// </summary>
public class Voucher_client
{
    public Int64 VoucherID { get; set; }
    public Int64 ClientID { get; set; }
    public Int64 PointAmount { get; set; }

}

/// <summary>
/// Setters notify even when the value is unchanged. DiscountType is stored as an integer and not
/// interpreted here, and DiscountAmount is not checked against it.
/// </summary>
public class Voucher_info : INotifyPropertyChanged
{
    private Int64 _VoucherID;
    private String _VoucherNameL;
    private String _VoucherNameF;
    private Int64 _PointAmount;
    private Int32 _DiscountType;
    private Decimal _DiscountAmount;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName supplies the setter's property name; when nothing is subscribed, ?.Invoke
    /// does nothing.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Int64 VoucherID
    {
        get
        {
            return _VoucherID;
        }

        set
        {
            _VoucherID = value;
            OnPropertyChanged();
        }
    }

    public String VoucherNameL
    {
        get
        {
            return _VoucherNameL;
        }

        set
        {
            _VoucherNameL = value;
            OnPropertyChanged();
        }
    }

    public String VoucherNameF
    {
        get
        {
            return _VoucherNameF;
        }

        set
        {
            _VoucherNameF = value;
            OnPropertyChanged();
        }
    }

    public Int64 PointAmount
    {
        get
        {
            return _PointAmount;
        }

        set
        {
            _PointAmount = value;
            OnPropertyChanged();
        }
    }

    public Int32 DiscountType
    {
        get
        {
            return _DiscountType;
        }

        set
        {
            _DiscountType = value;
            OnPropertyChanged();
        }
    }

    public Decimal DiscountAmount
    {
        get
        {
            return _DiscountAmount;
        }

        set
        {
            _DiscountAmount = value;
            OnPropertyChanged();
        }
    }
}
