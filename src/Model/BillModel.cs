/*
 * Carries one consumer's bill record. It holds the consumer number, name, location and tariff, the
 * billing month and bill number, meter values, the current, arrear and total amounts, and the
 * payment status. Each property only reads or writes its private backing field, with no validation
 * or derived values. For example, TotalBill keeps whatever was assigned and is not computed from
 * CurrentBill and ArrearBill.
 */
using System;
using System.Web;

namespace WebApplication1.Model
{
    public class BillModel
    {
        /// <summary>
        /// Number fields start at 0 and string fields start at null until they are set, so an
        /// unfilled bill reads as zero amounts with no name or status.
        /// </summary>
        private int _ConsumerNo;

        public int ConsumerNo
        {
            get { return _ConsumerNo; }
            set { _ConsumerNo = value; }
        }
        private string _ConsumerName;

        public string ConsumerName
        {
            get { return _ConsumerName; }
            set { _ConsumerName = value; }
        }
        private string _Location;

        public string Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        private string _Tarrif;

        public string Tarrif
        {
            get { return _Tarrif; }
            set { _Tarrif = value; }
        }

        /// <summary>
        /// Only BillMonth is a DateTime; DueDate and PayDate are strings, so they keep whatever
        /// text format the setter supplied and are not parsed or checked here.
        /// </summary>
        private DateTime _BillMonth;

        public DateTime BillMonth
        {
            get { return _BillMonth; }
            set { _BillMonth = value; }
        }
        private int _BillNo;

        public int BillNo
        {
            get { return _BillNo; }
            set { _BillNo = value; }
        }

        private int _CD;

        public int CD
        {
            get { return _CD; }
            set { _CD = value; }
        }

        private int _MeterCon;

        public int MeterCon
        {
            get { return _MeterCon; }
            set { _MeterCon = value; }
        }


        /// <summary>
        /// Reading, Consumption and the three bill amounts are doubles, so they keep fractional
        /// values in binary floating point.
        /// </summary>
        private double _Reading;

        public double Reading
        {
            get { return _Reading; }
            set { _Reading = value; }
        }

        private double _Consumption;

        public double Consumption
        {
            get { return _Consumption; }
            set { _Consumption = value; }
        }

        private double _CurrentBill;

        public double CurrentBill
        {
            get { return _CurrentBill; }
            set { _CurrentBill = value; }
        }
        private double _ArrearBill;

        public double ArrearBill
        {
            get { return _ArrearBill; }
            set { _ArrearBill = value; }
        }

        private double _TotalBill;

        public double TotalBill
        {
            get { return _TotalBill; }
            set { _TotalBill = value; }
        }

        private string _DueDate;

        public string DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; }
        }

        /// <summary>
        /// Paid is free text; nothing in this class limits which values it may hold.
        /// </summary>
        private string _Paid;

        public string Paid
        {
            get { return _Paid; }
            set { _Paid = value; }
        }

        private string _PayDate;

        public string PayDate
        {
            get { return _PayDate; }
            set { _PayDate = value; }
        }
    }
}
