/*
 * Plain data models for addresses, bookings, branches and class option sets, shaped for
 * Xamarin.Forms data binding. Most of these types implement INotifyPropertyChanged. In those
 * types, each property with a backing field stores the new value and then raises PropertyChanged
 * under its own name, so bound views refresh. Auto-properties mixed into those types hold values
 * but send no notification, and neither do the types without the interface. Option data comes in
 * two shapes: flat header and detail lists in Class_Properties, and Properties, a collection of
 * detail rows that also carries its header's fields, which suits grouped list views.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalneLor
{
    /// <summary>
    /// Bindable address record with an Int64 key, two name fields, a parent reference, a decimal
    /// delivery fee and an active flag. It also carries the timestamp and transaction-user fields
    /// that Booking_Info repeats.
    /// </summary>
    public class Address_Info: INotifyPropertyChanged
    {
        private Int64 _AddressID;
        private string _AddressNameL;
        private string _AddressNameF;
        private Int32 _ParentID;
        private decimal _DeliveryFees;
        private bool _IsActive;
        private DateTime _TS;
        private Int32 _TransUserID;
        private string _TransUserName;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName makes the compiler pass the calling property's name, so setters call
        /// this with no argument. The null-conditional invoke does nothing when no view has
        /// subscribed. It is raised on every set, even when the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        // member 
        public Int64 AddressID { get { return _AddressID; } set { _AddressID = value; OnPropertyChanged(); } }
        public string AddressNameL { get { return _AddressNameL; } set { _AddressNameL = value; OnPropertyChanged(); } }
        public string AddressNameF { get { return _AddressNameF; } set { _AddressNameF = value; OnPropertyChanged(); } }
        public Int32 ParentID { get { return _ParentID; } set { _ParentID = value; OnPropertyChanged(); } }
        public decimal DeliveryFees { get { return _DeliveryFees; } set { _DeliveryFees = value; OnPropertyChanged(); } }
        public bool IsActive { get { return _IsActive; } set { _IsActive = value; OnPropertyChanged(); } }      
        // info         
        public DateTime TS { get { return _TS; } set { _TS = value; OnPropertyChanged(); } }
        public Int32 TransUserID { get { return _TransUserID; } set { _TransUserID = value; OnPropertyChanged(); } }
        public string TransUserName { get { return _TransUserName; } set { _TransUserName = value; OnPropertyChanged(); } }        
    }

     /// <summary>
     /// Bindable booking record holding seat count, smoking flag, booking date, client and status
     /// IDs, a free-text Comment and the same audit fields as Address_Info.
     /// </summary>
     public class Booking_Info: INotifyPropertyChanged
        {
            private Int64 _BookingID;
            private Int32 _SeatCount;
            private bool _IsSmoking;
            private DateTime _BookingDate;
            private Int64 _ClientID;
            private Int32 _StatusID;
            private DateTime _TS;
            private Int32 _TransUserID;
            private string _TransUserName;
            private string _Comment;
        /// <summary>
        /// BranchID is an auto-property, so setting it raises no PropertyChanged, unlike the other
        /// properties of this class. A view bound to it will not see a later change.
        /// </summary>
        public int BranchID { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            // member 
            public Int64 BookingID { get { return _BookingID; } set { _BookingID = value; OnPropertyChanged(); } }
            public Int32 SeatCount { get { return _SeatCount; } set { _SeatCount = value; OnPropertyChanged(); } }
            public bool IsSmoking { get { return _IsSmoking; } set { _IsSmoking = value; OnPropertyChanged(); } }
            public DateTime BookingDate { get { return _BookingDate; } set { _BookingDate = value; OnPropertyChanged(); } }
            public Int64 ClientID { get { return _ClientID; } set { _ClientID = value; OnPropertyChanged(); } }
            public Int32 StatusID { get { return _StatusID; } set { _StatusID = value; OnPropertyChanged(); } }
            // info
            public DateTime TS { get { return _TS; } set { _TS = value; OnPropertyChanged(); } }
            public Int32 TransUserID { get { return _TransUserID; } set { _TransUserID = value; OnPropertyChanged(); } }
            public string TransUserName { get { return _TransUserName; } set { _TransUserName = value; OnPropertyChanged(); } }
            public string Comment { get { return _Comment; } set { _Comment = value; OnPropertyChanged(); } }
        }
    
    /// <summary>
    /// Opening-hour bounds with no change notification. They are DateTime values, so each bound
    /// carries a date part along with the time.
    /// </summary>
    public class BranchOpenHour
    {
        public DateTime FromOpenHour { get; set; }
        public DateTime ToOpenHour { get; set; }
    }

   /// <summary>
   /// Bindable branch record with names, two phone numbers, two address lines and an image path.
   /// All of these notify on set.
   /// </summary>
   public class Branch: INotifyPropertyChanged
    {
        private Int32 _BranchID;
        private string _BranchNameL;
        private string _BranchNameF;
        private string _BranchShortName;
        private string _Telephone1;
        private string _Telephone2;
        private string _Address1;
        private string _Address2;
        private string _ImagePath;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        // member 
        public Int32 BranchID { get { return _BranchID; } set { _BranchID = value; OnPropertyChanged(); } }
        public string BranchNameL { get { return _BranchNameL; } set { _BranchNameL = value; OnPropertyChanged(); } }
        public string BranchNameF { get { return _BranchNameF; } set { _BranchNameF = value; OnPropertyChanged(); } }
        public string BranchShortName { get { return _BranchShortName; } set { _BranchShortName = value; OnPropertyChanged(); } }
        public string Telephone1 { get { return _Telephone1; } set { _Telephone1 = value; OnPropertyChanged(); } }
        public string Telephone2 { get { return _Telephone2; } set { _Telephone2 = value; OnPropertyChanged(); } }
        public string Address1 { get { return _Address1; } set { _Address1 = value; OnPropertyChanged(); } }
        public string Address2 { get { return _Address2; } set { _Address2 = value; OnPropertyChanged(); } }
        public string ImagePath { get { return _ImagePath; } set { _ImagePath = value; OnPropertyChanged(); } }        

        /// <summary>
        /// The coordinates are stored as strings rather than numbers. These four properties,
        /// including the opening hours, are auto-properties, so changing them raises no
        /// PropertyChanged.
        /// </summary>
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public DateTime FromOpenHour { get; set; }
        public DateTime ToOpenHour { get; set; }
    }

    /// <summary>
    /// A group of option rows. As an ObservableCollection, it raises collection-changed events when
    /// rows are added or removed. The header fields on it are plain auto-properties with no
    /// notification. They mirror Class_Properties_H except that there is no ClassID.
    /// </summary>
    public class Properties : ObservableCollection<Class_Properties_D>
    {
        public int Properties_HID { get; set; }
        public string Properties_DescL { get; set; }
        public string Properties_DescF { get; set; }
        public bool Mandatory { get; set; }
    }
    /// <summary>
    /// Holds header and detail rows in two separate lists. They are public fields initialized at
    /// construction, so a new instance starts with two empty lists rather than nulls.
    /// </summary>
    public class Class_Properties
    {              
        public List<Class_Properties_H> lstH = new List<Class_Properties_H>();
        public List<Class_Properties_D> lstD = new List<Class_Properties_D>();
    }
    /// <summary>
    /// Header of an option set, carrying a ClassID, two descriptions and a Mandatory flag. It is a
    /// plain class, so none of its changes notify bindings.
    /// </summary>
    public class Class_Properties_H
    {
        public int Properties_HID { get; set; }
        public int ClassID { get; set; }
        public string Properties_DescL { get; set; }
        public string Properties_DescF { get; set; }
        public bool Mandatory { get; set; } 
    }
    /// <summary>
    /// Bindable option row. Every property is backed by a field and raises PropertyChanged on set,
    /// so check state and visibility bindings update as the row changes. IsChecked and IsCheckedR
    /// are independent flags, and setting one does not touch the other.
    /// </summary>
    public class Class_Properties_D : INotifyPropertyChanged
    {
        private int _Properties_HID;
        private int _Properties_DID;
        private string _PropertiesD_DescL;
        private string _PropertiesD_DescF;
        private decimal _Additional_Price;
        private bool _Mandatory;
        private bool _IsChecked;
        private bool _IsCheckedR;
        private bool _IsVisible;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int Properties_HID { get { return _Properties_HID; } set { _Properties_HID = value; OnPropertyChanged(); } }
        public int Properties_DID { get { return _Properties_DID; } set { _Properties_DID = value; OnPropertyChanged(); } }
        public string PropertiesD_DescL { get { return _PropertiesD_DescL; } set { _PropertiesD_DescL = value; OnPropertyChanged(); } }
        public string PropertiesD_DescF { get { return _PropertiesD_DescF; } set { _PropertiesD_DescF = value; OnPropertyChanged(); } }
        /// <summary>
        /// The getter passes the stored value through Utils.RoundPrice on every read, while the
        /// setter stores the value as given. The field therefore keeps the unrounded amount, and
        /// every reader, bindings included, receives the result of RoundPrice.
        /// </summary>
        public decimal Additional_Price { get { return Utils.RoundPrice(_Additional_Price); } set { _Additional_Price = value; OnPropertyChanged(); } }
        public bool Mandatory { get { return _Mandatory; } set { _Mandatory = value; OnPropertyChanged(); } }
        public bool IsChecked { get { return _IsChecked; } set { _IsChecked = value; OnPropertyChanged(); } }
        public bool IsCheckedR { get { return _IsCheckedR; } set { _IsCheckedR = value; OnPropertyChanged(); } }
        public bool IsVisible { get { return _IsVisible; } set { _IsVisible = value; OnPropertyChanged(); } }
    }
}
