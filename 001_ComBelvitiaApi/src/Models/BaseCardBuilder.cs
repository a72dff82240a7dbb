/*
 * Wraps a Java card-builder class for C#, so managed code can set card and billing-address values
 * on the Java object. The protected string properties read and write the Java object's String
 * fields directly over JNI. Each public method passes one string to the Java method of the same
 * name and returns whatever object that method returns. Calls also run the other way: each
 * Get...Handler named in a Register attribute supplies a cached delegate to an n_ method, which
 * lets Java reach a managed override. All lookups go through the shared static _members table, and
 * every member needs the Java instance that a constructor creates or wraps.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']"
	[global::Android.Runtime.Register ("com/belvitia/api/models/BaseCardBuilder", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
	public abstract class BaseCardBuilder : global::Com.Belvitia.Api.Models.PaymentMethodBuilder, global::Android.OS.IParcelable
	{
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='BILLING_ADDRESS_KEY']"
		[Register ("BILLING_ADDRESS_KEY")]
		protected const string BillingAddressKey = (string) "billingAddress";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='CARDHOLDER_NAME_KEY']"
		[Register ("CARDHOLDER_NAME_KEY")]
		protected const string CardholderNameKey = (string) "cardholderName";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COMPANY_KEY']"
		[Register ("COMPANY_KEY")]
		protected const string CompanyKey = (string) "company";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COUNTRY_CODE_ALPHA2_KEY']"
		[Register ("COUNTRY_CODE_ALPHA2_KEY")]
		protected const string CountryCodeAlpha2Key = (string) "countryCodeAlpha2";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COUNTRY_CODE_ALPHA3_KEY']"
		[Register ("COUNTRY_CODE_ALPHA3_KEY")]
		protected const string CountryCodeAlpha3Key = (string) "countryCodeAlpha3";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COUNTRY_CODE_KEY']"
		[Register ("COUNTRY_CODE_KEY")]
		protected const string CountryCodeKey = (string) "countryCode";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COUNTRY_CODE_NUMERIC_KEY']"
		[Register ("COUNTRY_CODE_NUMERIC_KEY")]
		protected const string CountryCodeNumericKey = (string) "countryCodeNumeric";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='COUNTRY_NAME_KEY']"
		[Register ("COUNTRY_NAME_KEY")]
		protected const string CountryNameKey = (string) "countryName";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='CREDIT_CARD_KEY']"
		[Register ("CREDIT_CARD_KEY")]
		protected const string CreditCardKey = (string) "creditCard";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='CVV_KEY']"
		[Register ("CVV_KEY")]
		protected const string CvvKey = (string) "cvv";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='EXPIRATION_MONTH_KEY']"
		[Register ("EXPIRATION_MONTH_KEY")]
		protected const string ExpirationMonthKey = (string) "expirationMonth";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='EXPIRATION_YEAR_KEY']"
		[Register ("EXPIRATION_YEAR_KEY")]
		protected const string ExpirationYearKey = (string) "expirationYear";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='EXTENDED_ADDRESS_KEY']"
		[Register ("EXTENDED_ADDRESS_KEY")]
		protected const string ExtendedAddressKey = (string) "extendedAddress";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='FIRST_NAME_KEY']"
		[Register ("FIRST_NAME_KEY")]
		protected const string FirstNameKey = (string) "firstName";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='LAST_NAME_KEY']"
		[Register ("LAST_NAME_KEY")]
		protected const string LastNameKey = (string) "lastName";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='LOCALITY_KEY']"
		[Register ("LOCALITY_KEY")]
		protected const string LocalityKey = (string) "locality";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='NUMBER_KEY']"
		[Register ("NUMBER_KEY")]
		protected const string NumberKey = (string) "number";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='POSTAL_CODE_KEY']"
		[Register ("POSTAL_CODE_KEY")]
		protected const string PostalCodeKey = (string) "postalCode";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='REGION_KEY']"
		[Register ("REGION_KEY")]
		protected const string RegionKey = (string) "region";
		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='STREET_ADDRESS_KEY']"
		[Register ("STREET_ADDRESS_KEY")]
		protected const string StreetAddressKey = (string) "streetAddress";

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCardholderName']"
		[Register ("mCardholderName")]
		protected string MCardholderName {
			// Reading MCardholderName asks JNI for the Java object's mCardholderName field. The
			// key joins the field name and its JNI type descriptor, and both must match the Java
			// declaration exactly or the lookup fails at run time.
			get {
				// GetString turns the returned local reference into a managed string.
				// TransferLocalRef lets it release that reference afterwards, so repeated reads do
				// not fill the JNI local reference table.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCardholderName.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			// Writing stores a new Java string into the field. The field keeps its own reference
			// to that string, so the local reference made here is only needed until SetValue
			// returns.
			set {
				// NewString copies the managed text into a new Java string and yields a local
				// reference that this setter owns.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					// The raw handle is wrapped only for the SetValue call. The local reference
					// still has to be freed by the finally block below.
					_members.InstanceFields.SetValue ("mCardholderName.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					// This runs even when SetValue throws, so a failed write does not leak the
					// local reference. Without the finally block, every assignment would leave one
					// more local reference behind.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCardnumber']"
		[Register ("mCardnumber")]
		protected string MCardnumber {
			// This property backs the field mCardnumber, spelled with a lower-case n. The lookup
			// key must keep that spelling even though the builder method below is named
			// CardNumber.
			get {
				// The read path is the same as for MCardholderName: the local reference from the
				// field read is handed to GetString and released there.
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCardnumber.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCardnumber.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					// The reference is freed in finally, so an exception from SetValue cannot leak
					// the Java string created above.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCompany']"
		[Register ("mCompany")]
		protected string MCompany {
			// Reads the mCompany String field of the Java object. A null field comes back through
			// GetString rather than being checked here.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCompany.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// Each assignment builds a new Java string. Setting the field replaces the
				// previous value on the Java side.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCompany.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCountryCode']"
		[Register ("mCountryCode")]
		protected string MCountryCode {
			// mCountryCode is a separate field from mCountryCodeAlpha2, mCountryCodeAlpha3 and
			// mCountryCodeNumeric below. Each property touches only its own field, so setting one
			// leaves the others as they were.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCountryCode.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCountryCode.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCountryCodeAlpha2']"
		[Register ("mCountryCodeAlpha2")]
		protected string MCountryCodeAlpha2 {
			// This is the field key for the two-letter country code. The builder method
			// CountryCodeAlpha2 that goes with this value is marked Obsolete, but this protected
			// field property is not.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCountryCodeAlpha2.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCountryCodeAlpha2.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCountryCodeAlpha3']"
		[Register ("mCountryCodeAlpha3")]
		protected string MCountryCodeAlpha3 {
			// Reads the three-letter country code field. Like the two-letter form, its builder
			// method is marked Obsolete, but the field itself stays reachable here.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCountryCodeAlpha3.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCountryCodeAlpha3.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCountryCodeNumeric']"
		[Register ("mCountryCodeNumeric")]
		protected string MCountryCodeNumeric {
			// Although the name says numeric, this field is a Java String. The value travels as
			// text, and no number parsing happens in this property.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCountryCodeNumeric.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCountryCodeNumeric.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCountryName']"
		[Register ("mCountryName")]
		protected string MCountryName {
			// Reads mCountryName. Its builder method CountryName is one of the four country
			// methods marked Obsolete.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCountryName.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCountryName.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mCvv']"
		[Register ("mCvv")]
		protected string MCvv {
			// The CVV field is converted like every other field here. The text passes through
			// unchanged in both directions.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mCvv.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mCvv.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mExpirationMonth']"
		[Register ("mExpirationMonth")]
		protected string MExpirationMonth {
			// Expiration month and year are stored in two separate String fields. ExpirationDate
			// below only forwards one string to Java and never touches these fields from managed
			// code.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mExpirationMonth.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mExpirationMonth.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mExpirationYear']"
		[Register ("mExpirationYear")]
		protected string MExpirationYear {
			// Reads mExpirationYear as text. Whether it holds two or four digits is not checked in
			// this wrapper.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mExpirationYear.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mExpirationYear.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mExtendedAddress']"
		[Register ("mExtendedAddress")]
		protected string MExtendedAddress {
			// Reads mExtendedAddress, the address line that is kept apart from mStreetAddress.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mExtendedAddress.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mExtendedAddress.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mFirstName']"
		[Register ("mFirstName")]
		protected string MFirstName {
			// First and last name are fields separate from mCardholderName. From managed code,
			// setting MFirstName does not change the cardholder name field.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mFirstName.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mFirstName.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mLastName']"
		[Register ("mLastName")]
		protected string MLastName {
			// Reads mLastName. The get and set pattern is the same as for the other String fields.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mLastName.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mLastName.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mLocality']"
		[Register ("mLocality")]
		protected string MLocality {
			// Reads mLocality, one of the billing-address parts alongside mRegion, mPostalCode and
			// mStreetAddress.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mLocality.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mLocality.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mPostalCode']"
		[Register ("mPostalCode")]
		protected string MPostalCode {
			// The postal code is kept as a String, so leading zeros and letters survive the round
			// trip through JNI.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mPostalCode.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mPostalCode.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mRegion']"
		[Register ("mRegion")]
		protected string MRegion {
			// Reads mRegion. Like every field here, it is looked up by its name and descriptor
			// through _members on each access.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mRegion.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mRegion.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/field[@name='mStreetAddress']"
		[Register ("mStreetAddress")]
		protected string MStreetAddress {
			// Reads mStreetAddress, the last of the String field properties. The key string format
			// is the same as for all the others.
			get {
				return JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("mStreetAddress.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("mStreetAddress.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Hides the base class_ref with this class's own JNI class handle, taken from _members.
		// Code in the assembly uses it when it needs the Java class of this exact type.
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		// Lets code in the Java.Lang.Object base use this class's member table, so field and
		// method lookups resolve against this Java class rather than a base class.
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		// Reports this class's Java class handle to the base type. Together with ThresholdType, it
		// marks which level of the class hierarchy this wrapper speaks for.
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		// This is the managed counterpart of ThresholdClass. It is the type recorded in _members,
		// which is BaseCardBuilder itself, not the runtime type of a subclass.
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		// Used when the runtime wraps a Java object that already exists. transfer says whether
		// this wrapper takes over the given reference or leaves it with the caller. No new Java
		// object is created.
		protected BaseCardBuilder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Creates a new Java object through the no-argument Java constructor. Because the class is
		// abstract, this runs only from a managed subclass constructor.
		[Register (".ctor", "()V", "")]
		public unsafe BaseCardBuilder ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// This is the JNI signature of the Java constructor. It selects the constructor that
			// StartCreateInstance and FinishCreateInstance use, so both calls must receive the
			// same value.
			const string __id = "()V";

			// A non-zero handle means a Java object already exists for this wrapper. Creating
			// another would leave two Java objects behind one managed object, so the constructor
			// returns early.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Passing the runtime type rather than typeof(BaseCardBuilder) lets a managed subclass
			// get an instance of its own Java counterpart.
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			// The handle is attached before FinishCreateInstance runs the Java constructor, so a
			// call that reaches back into managed code during construction can find this wrapper.
			// The wrapper takes ownership of the local reference.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			// Runs the Java constructor chosen by __id on the object allocated above. There are no
			// arguments, so null is passed.
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		// Builds a wrapper from an Android Parcel by calling the matching Java constructor, which
		// is how a parcelled builder is read back.
		[Register (".ctor", "(Landroid/os/Parcel;)V", "")]
		protected unsafe BaseCardBuilder (global::Android.OS.Parcel @in)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "(Landroid/os/Parcel;)V";

			// This is the same early return as in the no-argument constructor: an existing handle
			// means the Java object is already there.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Reserves one argument slot on the stack. The slot lives only for this call, which is
			// enough because Java receives the handle it holds, not the slot.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Parcel is passed to Java as a null reference instead of throwing here. The
			// Java constructor decides what happens then.
			__args [0] = new JniArgumentValue ((@in == null) ? IntPtr.Zero : ((global::Java.Lang.Object) @in).Handle);
			// The same argument array goes to StartCreateInstance and FinishCreateInstance, so
			// both steps see the same parcel handle.
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
		}

		// Each static delegate below caches the callback for one Java method. Its Get...Handler
		// creates it on first use and returns the same instance afterwards, and the static field
		// keeps it referenced so it is not collected while native code holds a pointer to it.
		static Delegate cb_getApiPath;
		static Delegate cb_getResponsePaymentMethodType;
		// Caches the callback for build, the only one here that takes two arguments and returns
		// nothing.
		static Delegate cb_build_Lorg_json_JSONObject_Lorg_json_JSONObject_;
		static Delegate cb_cardNumber_Ljava_lang_String_;
		static Delegate cb_cardholderName_Ljava_lang_String_;
		static Delegate cb_company_Ljava_lang_String_;
		static Delegate cb_countryCode_Ljava_lang_String_;
		static Delegate cb_countryCodeAlpha2_Ljava_lang_String_;
		static Delegate cb_countryCodeAlpha3_Ljava_lang_String_;
		static Delegate cb_countryCodeNumeric_Ljava_lang_String_;
		static Delegate cb_countryName_Ljava_lang_String_;
		static Delegate cb_cvv_Ljava_lang_String_;
		// Caches the callback for describeContents, the only one here that returns a primitive int
		// instead of a reference.
		static Delegate cb_describeContents;
		// Caches the callback for expirationDate, which has no matching String field property in
		// this class.
		static Delegate cb_expirationDate_Ljava_lang_String_;
		static Delegate cb_expirationMonth_Ljava_lang_String_;
		static Delegate cb_expirationYear_Ljava_lang_String_;
		static Delegate cb_extendedAddress_Ljava_lang_String_;
		static Delegate cb_firstName_Ljava_lang_String_;
		static Delegate cb_lastName_Ljava_lang_String_;
		static Delegate cb_locality_Ljava_lang_String_;
		static Delegate cb_postalCode_Ljava_lang_String_;
		static Delegate cb_region_Ljava_lang_String_;
		static Delegate cb_streetAddress_Ljava_lang_String_;
		// ApiPath overrides the base builder property. The getter asks the Java object's
		// getApiPath method for the value and converts the returned Java string.
		public override unsafe string ApiPath {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='getApiPath' and count(parameter)=0]"
			[Register ("getApiPath", "()Ljava/lang/String;", "GetGetApiPathHandler")]
			get {
				// The call dispatches virtually on the Java side, so a Java subclass's getApiPath
				// supplies the answer. The argument pointer is null because the method takes no
				// parameters.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getApiPath.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// This handler is named in the Register attribute above. The runtime asks it for the
		// callback when a managed subclass overrides ApiPath, and it returns the cached delegate.
		static Delegate GetGetApiPathHandler ()
		{
			// The delegate is created only when the cache is empty. Later requests get the same
			// delegate from cb_getApiPath.
			if (cb_getApiPath == null)
				cb_getApiPath = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetApiPath);
			return cb_getApiPath;
		}

		// Java enters here to read ApiPath from a managed override. The method finds the managed
		// wrapper for native__this and returns the property as a new Java string.
		static IntPtr n_GetApiPath (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the reference belongs to the Java caller's frame, so
			// the wrapper must not free it.
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString returns a local reference that becomes the return value handed to Java.
			return JNIEnv.NewString (__this.ApiPath);
		}

		// ResponsePaymentMethodType overrides the base property. The getter calls the Java
		// getResponsePaymentMethodType method and converts the returned string.
		public override unsafe string ResponsePaymentMethodType {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='getResponsePaymentMethodType' and count(parameter)=0]"
			[Register ("getResponsePaymentMethodType", "()Ljava/lang/String;", "GetGetResponsePaymentMethodTypeHandler")]
			get {
				// The returned local reference is released by GetString through TransferLocalRef,
				// just as in ApiPath.
				return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getResponsePaymentMethodType.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Supplies the callback Java uses when a managed subclass overrides
		// ResponsePaymentMethodType.
		static Delegate GetGetResponsePaymentMethodTypeHandler ()
		{
			// The callback is built lazily and then cached in cb_getResponsePaymentMethodType.
			if (cb_getResponsePaymentMethodType == null)
				cb_getResponsePaymentMethodType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetResponsePaymentMethodType);
			return cb_getResponsePaymentMethodType;
		}

		// This is the reverse path: the override's string value is returned to Java as a newly
		// created Java string.
		static IntPtr n_GetResponsePaymentMethodType (IntPtr jnienv, IntPtr native__this)
		{
			// Looks up the existing managed wrapper without taking ownership of the caller's
			// reference.
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ResponsePaymentMethodType);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='build' and count(parameter)=2 and parameter[1][@type='org.json.JSONObject'] and parameter[2][@type='org.json.JSONObject']]"
		[Register ("build", "(Lorg/json/JSONObject;Lorg/json/JSONObject;)V", "GetBuild_Lorg_json_JSONObject_Lorg_json_JSONObject_Handler")]
		protected override unsafe void Build (global::Org.Json.JSONObject json, global::Org.Json.JSONObject paymentMethodNonceJson)
		{
			// Two argument slots hold the values in the order of the Java signature: json first,
			// then paymentMethodNonceJson.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			// A null JSONObject is passed as a null Java reference instead of throwing here.
			__args [0] = new JniArgumentValue ((json == null) ? IntPtr.Zero : ((global::Java.Lang.Object) json).Handle);
			__args [1] = new JniArgumentValue ((paymentMethodNonceJson == null) ? IntPtr.Zero : ((global::Java.Lang.Object) paymentMethodNonceJson).Handle);
			// This is a void call. A Java exception raised by build surfaces here as a managed
			// exception.
			_members.InstanceMethods.InvokeVirtualVoidMethod ("build.(Lorg/json/JSONObject;Lorg/json/JSONObject;)V", this, __args);
		}

		// Supplies the callback for build. It is cached in
		// cb_build_Lorg_json_JSONObject_Lorg_json_JSONObject_ after the first request.
		static Delegate GetBuild_Lorg_json_JSONObject_Lorg_json_JSONObject_Handler ()
		{
			if (cb_build_Lorg_json_JSONObject_Lorg_json_JSONObject_ == null)
				cb_build_Lorg_json_JSONObject_Lorg_json_JSONObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Build_Lorg_json_JSONObject_Lorg_json_JSONObject_);
			return cb_build_Lorg_json_JSONObject_Lorg_json_JSONObject_;
		}

		// Java calls this when build runs on an object whose managed type overrides Build. It
		// wraps the receiver and both JSON arguments, then calls the managed override.
		static void n_Build_Lorg_json_JSONObject_Lorg_json_JSONObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_json, IntPtr native_paymentMethodNonceJson)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// GetObject wraps the JSON handles without taking ownership. A null handle gives a
			// null JSONObject, which matches the null mapping in Build.
			global::Org.Json.JSONObject json = Java.Lang.Object.GetObject<Org.Json.JSONObject> (native_json, JniHandleOwnership.DoNotTransfer);
			global::Org.Json.JSONObject paymentMethodNonceJson = Java.Lang.Object.GetObject<Org.Json.JSONObject> (native_paymentMethodNonceJson, JniHandleOwnership.DoNotTransfer);
			// Because Build is virtual, a managed subclass's override runs here, not the wrapper
			// above.
			__this.Build (json, paymentMethodNonceJson);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='cardNumber' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("cardNumber", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCardNumber_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object CardNumber (string number)
		{
			// CardNumber passes the number to the Java cardNumber method as a new Java string.
			// This method owns that local reference until the finally block runs.
			IntPtr native_number = JNIEnv.NewString (number);
			try {
				// The stackalloc is inside the try block. The slot is released on return, and only
				// the handle it holds crosses into Java.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_number);
				// The Java signature returns Object, the erased form of the class's type parameter
				// T, so the result arrives as a plain reference.
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("cardNumber.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				// GetObject wraps the returned reference as Java.Lang.Object and takes ownership
				// of it. Callers must convert it to the concrete type they expect.
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releases the argument string whether the Java call succeeded or threw.
				JNIEnv.DeleteLocalRef (native_number);
			}
		}

		// Returns the cached callback for cardNumber, creating it the first time it is asked for.
		static Delegate GetCardNumber_Ljava_lang_String_Handler ()
		{
			if (cb_cardNumber_Ljava_lang_String_ == null)
				cb_cardNumber_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CardNumber_Ljava_lang_String_);
			return cb_cardNumber_Ljava_lang_String_;
		}

		// Java calls this when cardNumber runs on a managed subclass. The string argument becomes
		// a managed string, the override is called, and its result goes back as a new local
		// reference.
		static IntPtr n_CardNumber_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_number)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DoNotTransfer leaves the argument reference with the Java caller, which still owns
			// it.
			string number = JNIEnv.GetString (native_number, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle gives Java a reference it can own independently of the managed
			// result object.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CardNumber (number));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='cardholderName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("cardholderName", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCardholderName_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object CardholderName (string cardholderName)
		{
			// CardholderName follows the same pattern as CardNumber: make a Java string, call the
			// Java method, wrap the Object result, and free the string.
			IntPtr native_cardholderName = JNIEnv.NewString (cardholderName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_cardholderName);
				// The key "cardholderName" plus its signature selects the Java method. A mismatch
				// would fail at run time, not when the project builds.
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("cardholderName.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// The local reference is freed in finally, so a Java exception does not leak it.
				JNIEnv.DeleteLocalRef (native_cardholderName);
			}
		}

		static Delegate GetCardholderName_Ljava_lang_String_Handler ()
		{
			if (cb_cardholderName_Ljava_lang_String_ == null)
				cb_cardholderName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CardholderName_Ljava_lang_String_);
			return cb_cardholderName_Ljava_lang_String_;
		}

		// Callback for Java callers: it converts the argument, calls the virtual CardholderName,
		// and returns its result as a local reference.
		static IntPtr n_CardholderName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_cardholderName)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string cardholderName = JNIEnv.GetString (native_cardholderName, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CardholderName (cardholderName));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='company' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("company", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCompany_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object Company (string company)
		{
			// Company sends the company string to the Java company method.
			IntPtr native_company = JNIEnv.NewString (company);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_company);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("company.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				// The returned reference is owned by the new wrapper after this call, so it must
				// not be deleted again here.
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_company);
			}
		}

		static Delegate GetCompany_Ljava_lang_String_Handler ()
		{
			if (cb_company_Ljava_lang_String_ == null)
				cb_company_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Company_Ljava_lang_String_);
			return cb_company_Ljava_lang_String_;
		}

		// Reverse path for company. A null result from the override is turned into a handle by
		// ToLocalJniHandle before it goes back to Java.
		static IntPtr n_Company_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_company)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string company = JNIEnv.GetString (native_company, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Company (company));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='countryCode' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("countryCode", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCountryCode_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object CountryCode (string countryCode)
		{
			// CountryCode forwards to the Java countryCode method. Unlike the next four country
			// methods, it is not marked Obsolete.
			IntPtr native_countryCode = JNIEnv.NewString (countryCode);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_countryCode);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("countryCode.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_countryCode);
			}
		}

		static Delegate GetCountryCode_Ljava_lang_String_Handler ()
		{
			if (cb_countryCode_Ljava_lang_String_ == null)
				cb_countryCode_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CountryCode_Ljava_lang_String_);
			return cb_countryCode_Ljava_lang_String_;
		}

		// Java enters here for an overridden CountryCode. The argument reference stays owned by
		// Java.
		static IntPtr n_CountryCode_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryCode)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string countryCode = JNIEnv.GetString (native_countryCode, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CountryCode (countryCode));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='countryCodeAlpha2' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("countryCodeAlpha2", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCountryCodeAlpha2_Ljava_lang_String_Handler")]
		[Obsolete ("deprecated")]
		public virtual unsafe global::Java.Lang.Object CountryCodeAlpha2 (string countryCodeAlpha2)
		{
			// This method is marked Obsolete. It still forwards the two-letter code to the Java
			// countryCodeAlpha2 method unchanged.
			IntPtr native_countryCodeAlpha2 = JNIEnv.NewString (countryCodeAlpha2);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_countryCodeAlpha2);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("countryCodeAlpha2.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				// Wraps the Object result, the same as the other builder methods.
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_countryCodeAlpha2);
			}
		}

		static Delegate GetCountryCodeAlpha2_Ljava_lang_String_Handler ()
		{
			if (cb_countryCodeAlpha2_Ljava_lang_String_ == null)
				cb_countryCodeAlpha2_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CountryCodeAlpha2_Ljava_lang_String_);
			return cb_countryCodeAlpha2_Ljava_lang_String_;
		}

		// Callback for countryCodeAlpha2. Calling the obsolete managed override from here is
		// expected.
		static IntPtr n_CountryCodeAlpha2_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryCodeAlpha2)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string countryCodeAlpha2 = JNIEnv.GetString (native_countryCodeAlpha2, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CountryCodeAlpha2 (countryCodeAlpha2));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='countryCodeAlpha3' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("countryCodeAlpha3", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCountryCodeAlpha3_Ljava_lang_String_Handler")]
		[Obsolete ("deprecated")]
		public virtual unsafe global::Java.Lang.Object CountryCodeAlpha3 (string countryCodeAlpha3)
		{
			// Obsolete like CountryCodeAlpha2. The three-letter code is passed through as text.
			IntPtr native_countryCodeAlpha3 = JNIEnv.NewString (countryCodeAlpha3);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_countryCodeAlpha3);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("countryCodeAlpha3.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_countryCodeAlpha3);
			}
		}

		static Delegate GetCountryCodeAlpha3_Ljava_lang_String_Handler ()
		{
			if (cb_countryCodeAlpha3_Ljava_lang_String_ == null)
				cb_countryCodeAlpha3_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CountryCodeAlpha3_Ljava_lang_String_);
			return cb_countryCodeAlpha3_Ljava_lang_String_;
		}

		// Reverse path for countryCodeAlpha3, with the same ownership rules as the other string
		// callbacks.
		static IntPtr n_CountryCodeAlpha3_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryCodeAlpha3)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string countryCodeAlpha3 = JNIEnv.GetString (native_countryCodeAlpha3, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CountryCodeAlpha3 (countryCodeAlpha3));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='countryCodeNumeric' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("countryCodeNumeric", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCountryCodeNumeric_Ljava_lang_String_Handler")]
		[Obsolete ("deprecated")]
		public virtual unsafe global::Java.Lang.Object CountryCodeNumeric (string countryCodeNumeric)
		{
			// Obsolete. The numeric country code is still sent as a Java String, so no conversion
			// to a number happens here.
			IntPtr native_countryCodeNumeric = JNIEnv.NewString (countryCodeNumeric);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_countryCodeNumeric);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("countryCodeNumeric.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_countryCodeNumeric);
			}
		}

		static Delegate GetCountryCodeNumeric_Ljava_lang_String_Handler ()
		{
			if (cb_countryCodeNumeric_Ljava_lang_String_ == null)
				cb_countryCodeNumeric_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CountryCodeNumeric_Ljava_lang_String_);
			return cb_countryCodeNumeric_Ljava_lang_String_;
		}

		// Callback for countryCodeNumeric. The value reaches the managed override as a string.
		static IntPtr n_CountryCodeNumeric_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryCodeNumeric)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string countryCodeNumeric = JNIEnv.GetString (native_countryCodeNumeric, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CountryCodeNumeric (countryCodeNumeric));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='countryName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("countryName", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCountryName_Ljava_lang_String_Handler")]
		[Obsolete ("deprecated")]
		public virtual unsafe global::Java.Lang.Object CountryName (string countryName)
		{
			// CountryName is the fourth obsolete country method. It forwards the name unchanged.
			IntPtr native_countryName = JNIEnv.NewString (countryName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_countryName);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("countryName.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_countryName);
			}
		}

		static Delegate GetCountryName_Ljava_lang_String_Handler ()
		{
			if (cb_countryName_Ljava_lang_String_ == null)
				cb_countryName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CountryName_Ljava_lang_String_);
			return cb_countryName_Ljava_lang_String_;
		}

		// Reverse path for countryName. The result is returned to Java as a local reference.
		static IntPtr n_CountryName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryName)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string countryName = JNIEnv.GetString (native_countryName, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CountryName (countryName));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='cvv' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("cvv", "(Ljava/lang/String;)Ljava/lang/Object;", "GetCvv_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object Cvv (string cvv)
		{
			// Cvv forwards the code to the Java cvv method. The local Java string lives only until
			// the finally block.
			IntPtr native_cvv = JNIEnv.NewString (cvv);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_cvv);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("cvv.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Releasing the reference removes only this local handle. The Java side may still
				// hold the string it was given.
				JNIEnv.DeleteLocalRef (native_cvv);
			}
		}

		static Delegate GetCvv_Ljava_lang_String_Handler ()
		{
			if (cb_cvv_Ljava_lang_String_ == null)
				cb_cvv_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Cvv_Ljava_lang_String_);
			return cb_cvv_Ljava_lang_String_;
		}

		// Callback for cvv. It converts the argument and returns the override's result to Java.
		static IntPtr n_Cvv_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_cvv)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string cvv = JNIEnv.GetString (native_cvv, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Cvv (cvv));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='describeContents' and count(parameter)=0]"
		[Register ("describeContents", "()I", "GetDescribeContentsHandler")]
		public virtual unsafe int DescribeContents ()
		{
			// Returns the Java describeContents result unchanged. No reference conversion is
			// needed for an int.
			return _members.InstanceMethods.InvokeVirtualInt32Method ("describeContents.()I", this, null);
		}

		// Supplies the describeContents callback. Its delegate type returns int, unlike the
		// reference-returning handlers.
		static Delegate GetDescribeContentsHandler ()
		{
			if (cb_describeContents == null)
				cb_describeContents = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_DescribeContents);
			return cb_describeContents;
		}

		// Java calls this for a managed subclass that overrides DescribeContents. The int goes
		// straight back.
		static int n_DescribeContents (IntPtr jnienv, IntPtr native__this)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.DescribeContents ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='expirationDate' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("expirationDate", "(Ljava/lang/String;)Ljava/lang/Object;", "GetExpirationDate_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object ExpirationDate (string expirationDate)
		{
			// ExpirationDate takes the expiration as one string and passes the text unchanged. Any
			// split into month and year happens only on the Java side.
			IntPtr native_expirationDate = JNIEnv.NewString (expirationDate);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_expirationDate);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("expirationDate.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_expirationDate);
			}
		}

		static Delegate GetExpirationDate_Ljava_lang_String_Handler ()
		{
			if (cb_expirationDate_Ljava_lang_String_ == null)
				cb_expirationDate_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExpirationDate_Ljava_lang_String_);
			return cb_expirationDate_Ljava_lang_String_;
		}

		// Callback for expirationDate. A null argument reference becomes a null managed string
		// through GetString.
		static IntPtr n_ExpirationDate_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_expirationDate)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string expirationDate = JNIEnv.GetString (native_expirationDate, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExpirationDate (expirationDate));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='expirationMonth' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("expirationMonth", "(Ljava/lang/String;)Ljava/lang/Object;", "GetExpirationMonth_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object ExpirationMonth (string expirationMonth)
		{
			// ExpirationMonth forwards the month text to the Java expirationMonth method.
			IntPtr native_expirationMonth = JNIEnv.NewString (expirationMonth);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_expirationMonth);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("expirationMonth.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_expirationMonth);
			}
		}

		static Delegate GetExpirationMonth_Ljava_lang_String_Handler ()
		{
			if (cb_expirationMonth_Ljava_lang_String_ == null)
				cb_expirationMonth_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExpirationMonth_Ljava_lang_String_);
			return cb_expirationMonth_Ljava_lang_String_;
		}

		// Reverse path for expirationMonth, using the same ownership rules as the other callbacks.
		static IntPtr n_ExpirationMonth_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_expirationMonth)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string expirationMonth = JNIEnv.GetString (native_expirationMonth, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExpirationMonth (expirationMonth));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='expirationYear' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("expirationYear", "(Ljava/lang/String;)Ljava/lang/Object;", "GetExpirationYear_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object ExpirationYear (string expirationYear)
		{
			// ExpirationYear forwards the year text to the Java expirationYear method.
			IntPtr native_expirationYear = JNIEnv.NewString (expirationYear);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_expirationYear);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("expirationYear.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_expirationYear);
			}
		}

		static Delegate GetExpirationYear_Ljava_lang_String_Handler ()
		{
			if (cb_expirationYear_Ljava_lang_String_ == null)
				cb_expirationYear_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExpirationYear_Ljava_lang_String_);
			return cb_expirationYear_Ljava_lang_String_;
		}

		// Callback for expirationYear. It returns the override's result as a new local reference.
		static IntPtr n_ExpirationYear_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_expirationYear)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string expirationYear = JNIEnv.GetString (native_expirationYear, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExpirationYear (expirationYear));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='extendedAddress' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("extendedAddress", "(Ljava/lang/String;)Ljava/lang/Object;", "GetExtendedAddress_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object ExtendedAddress (string extendedAddress)
		{
			// ExtendedAddress sends the additional address line to Java.
			IntPtr native_extendedAddress = JNIEnv.NewString (extendedAddress);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_extendedAddress);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("extendedAddress.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_extendedAddress);
			}
		}

		static Delegate GetExtendedAddress_Ljava_lang_String_Handler ()
		{
			if (cb_extendedAddress_Ljava_lang_String_ == null)
				cb_extendedAddress_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtendedAddress_Ljava_lang_String_);
			return cb_extendedAddress_Ljava_lang_String_;
		}

		// Reverse path for extendedAddress.
		static IntPtr n_ExtendedAddress_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_extendedAddress)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string extendedAddress = JNIEnv.GetString (native_extendedAddress, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExtendedAddress (extendedAddress));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='firstName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("firstName", "(Ljava/lang/String;)Ljava/lang/Object;", "GetFirstName_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object FirstName (string firstName)
		{
			// FirstName forwards to the Java firstName method. From managed code, this does not
			// touch CardholderName.
			IntPtr native_firstName = JNIEnv.NewString (firstName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_firstName);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("firstName.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_firstName);
			}
		}

		static Delegate GetFirstName_Ljava_lang_String_Handler ()
		{
			if (cb_firstName_Ljava_lang_String_ == null)
				cb_firstName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_FirstName_Ljava_lang_String_);
			return cb_firstName_Ljava_lang_String_;
		}

		// Callback for firstName. It converts the argument and calls the virtual override.
		static IntPtr n_FirstName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_firstName)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string firstName = JNIEnv.GetString (native_firstName, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.FirstName (firstName));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='lastName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("lastName", "(Ljava/lang/String;)Ljava/lang/Object;", "GetLastName_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object LastName (string lastName)
		{
			// LastName forwards to the Java lastName method.
			IntPtr native_lastName = JNIEnv.NewString (lastName);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_lastName);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("lastName.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_lastName);
			}
		}

		static Delegate GetLastName_Ljava_lang_String_Handler ()
		{
			if (cb_lastName_Ljava_lang_String_ == null)
				cb_lastName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_LastName_Ljava_lang_String_);
			return cb_lastName_Ljava_lang_String_;
		}

		// Reverse path for lastName.
		static IntPtr n_LastName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_lastName)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string lastName = JNIEnv.GetString (native_lastName, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.LastName (lastName));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='locality' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("locality", "(Ljava/lang/String;)Ljava/lang/Object;", "GetLocality_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object Locality (string locality)
		{
			// Locality forwards the locality string to Java.
			IntPtr native_locality = JNIEnv.NewString (locality);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_locality);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("locality.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_locality);
			}
		}

		static Delegate GetLocality_Ljava_lang_String_Handler ()
		{
			if (cb_locality_Ljava_lang_String_ == null)
				cb_locality_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Locality_Ljava_lang_String_);
			return cb_locality_Ljava_lang_String_;
		}

		// Callback for locality.
		static IntPtr n_Locality_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_locality)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string locality = JNIEnv.GetString (native_locality, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Locality (locality));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='postalCode' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("postalCode", "(Ljava/lang/String;)Ljava/lang/Object;", "GetPostalCode_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object PostalCode (string postalCode)
		{
			// PostalCode passes the code as text, so leading zeros are kept.
			IntPtr native_postalCode = JNIEnv.NewString (postalCode);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_postalCode);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("postalCode.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_postalCode);
			}
		}

		static Delegate GetPostalCode_Ljava_lang_String_Handler ()
		{
			if (cb_postalCode_Ljava_lang_String_ == null)
				cb_postalCode_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_PostalCode_Ljava_lang_String_);
			return cb_postalCode_Ljava_lang_String_;
		}

		// Reverse path for postalCode.
		static IntPtr n_PostalCode_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_postalCode)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string postalCode = JNIEnv.GetString (native_postalCode, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.PostalCode (postalCode));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='region' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("region", "(Ljava/lang/String;)Ljava/lang/Object;", "GetRegion_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object Region (string region)
		{
			// Region forwards the region string to Java.
			IntPtr native_region = JNIEnv.NewString (region);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_region);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("region.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_region);
			}
		}

		static Delegate GetRegion_Ljava_lang_String_Handler ()
		{
			if (cb_region_Ljava_lang_String_ == null)
				cb_region_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Region_Ljava_lang_String_);
			return cb_region_Ljava_lang_String_;
		}

		// Callback for region. It returns the override's result as a local reference.
		static IntPtr n_Region_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_region)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string region = JNIEnv.GetString (native_region, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Region (region));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='BaseCardBuilder']/method[@name='streetAddress' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("streetAddress", "(Ljava/lang/String;)Ljava/lang/Object;", "GetStreetAddress_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.Lang.Object StreetAddress (string streetAddress)
		{
			// StreetAddress is the last builder method. It uses the same create, call, wrap and
			// free sequence as the others.
			IntPtr native_streetAddress = JNIEnv.NewString (streetAddress);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_streetAddress);
				JniObjectReference __ret = _members.InstanceMethods.InvokeVirtualObjectMethod ("streetAddress.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_streetAddress);
			}
		}

		static Delegate GetStreetAddress_Ljava_lang_String_Handler ()
		{
			if (cb_streetAddress_Ljava_lang_String_ == null)
				cb_streetAddress_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_StreetAddress_Ljava_lang_String_);
			return cb_streetAddress_Ljava_lang_String_;
		}

		// Reverse path for streetAddress, the last callback registered by this class.
		static IntPtr n_StreetAddress_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_streetAddress)
		{
			Com.Belvitia.Api.Models.BaseCardBuilder __this = Java.Lang.Object.GetObject<Com.Belvitia.Api.Models.BaseCardBuilder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string streetAddress = JNIEnv.GetString (native_streetAddress, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.StreetAddress (streetAddress));
			return __ret;
		}

		// _members is shared by every instance. It ties the JNI class name to this managed type
		// and serves all field and method lookups above. As a static readonly field, it is
		// initialized before any member of the class first uses it.
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/belvitia/api/models/BaseCardBuilder", typeof (BaseCardBuilder));
	}
}
