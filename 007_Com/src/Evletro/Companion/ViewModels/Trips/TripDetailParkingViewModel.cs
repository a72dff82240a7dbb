/*
 * Describes real-time parking capacity of one Odv in trip details, per category: bicycle boxes,
 * cars, and spaces for disabled drivers, families and women. Each category reads a pair of
 * attribute keys, total and free, into one localized text, and a category is visible only when
 * that text is non-empty. The "no real-time data" label shows when every category is hidden.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Trips
{
    public class TripDetailParkingViewModel : ViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(TripDetailParkingViewModel);

        public static TripDetailParkingViewModel CreateInstance(Odv odv)
        {
            return (TripDetailParkingViewModel) Activator.CreateInstance(TEMPLATE_TYPE, odv);
        }

        public Odv Odv { get; set; }

        public bool NoRealtimeLabelVisibility { get { return !BicycleBoxVisibility && !CarVisibility && !CarHandicappedVisibility && !CarFamilyVisibility && !CarFemaleVisibility; } }

        public bool BicycleBoxVisibility { get { return !String.IsNullOrEmpty(BicycleBoxValue); } }
        public string BicycleBoxValue { get { return GetValue("BICYCLE_BOX", "FREE_BICYCLE_BOX"); } }

        public bool CarVisibility { get { return !String.IsNullOrEmpty(CarValue); } }
        public string CarValue { get { return GetValue("CAR", "FREE_CAR"); } }


        public bool CarHandicappedVisibility { get { return !String.IsNullOrEmpty(CarHandicappedValue); } }
        public string CarHandicappedValue { get { return GetValue("CAR_HANDICAPPED", "FREE_CAR_HANDICAPPED"); } }

        public bool CarFamilyVisibility { get { return !String.IsNullOrEmpty(CarFamilyValue); } }
        public string CarFamilyValue { get { return GetValue("CAR_FAMILY", "FREE_CAR_FAMILY_FREE"); } }

        public bool CarFemaleVisibility { get { return !String.IsNullOrEmpty(CarFemaleValue); } }
        public string CarFemaleValue { get { return GetValue("CAR_FEMALE", "FREE_CAR_FEMALE"); } }

        public TripDetailParkingViewModel(Odv odv)
        {
            Odv = odv;
        }

        /// <summary>
        /// Returns empty only when both keys are missing; if just one exists, the missing number is
        /// replaced by the localized "not available" text. For example CAR = "200" with no FREE_CAR
        /// puts "not available" in "-x-" (free) and "200" in "-y-" (total).
        /// </summary>
        private string GetValue(string value, string free_value)
        {
            if(Odv.Attributes.ContainsKey(value) || Odv.Attributes.ContainsKey(free_value))
            {
                string free_number = I18n.Get("Not_Available", null);
                if(Odv.Attributes.ContainsKey(free_value))
                {
                    free_number = Odv.Attributes[free_value];
                }
                string total_number = I18n.Get("Not_Available", null);
                if (Odv.Attributes.ContainsKey(value))
                {
                    total_number = Odv.Attributes[value];
                }
                return I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template", null).Replace("-x-", free_number).Replace("-y-", total_number);
            }
            return string.Empty;
        }
    }
}
