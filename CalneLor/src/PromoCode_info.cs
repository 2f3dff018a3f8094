/*
 * Holds a promo code's id, code text, discount type and discount amount. Each of its four setters
 * raises PropertyChanged so bound views refresh, and the event fires even when the value is
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

    public class PromoCode_info : INotifyPropertyChanged
    {
        private Int64 _PromoID;
        private String _PromoCode;
        private Int32 _DiscountType;
        private Decimal _DiscountAmount;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the setter's property name; when nothing is subscribed, the
        /// ?.Invoke does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Int64 PromoID
        {
            get
            {
                return _PromoID;
            }

            set
            {
                _PromoID = value;
                OnPropertyChanged();
            }
        }

        public String PromoCode
        {
            get
            {
                return _PromoCode;
            }

            set
            {
                _PromoCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DiscountType is stored as a plain integer and is not interpreted here. DiscountAmount is
        /// not checked against it.
        /// </summary>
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
