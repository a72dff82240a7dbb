/*
 * Stores a colour as one packed 32-bit ARGB value, with alpha in the top byte and blue in the
 * lowest. It can be built from components, raw integers or hex strings. The byte properties unpack
 * it, RGBA and RGB repack it in other orders, and it converts implicitly to a Xamarin.Forms Color
 * with each channel scaled to 0..1.
 */
namespace Com.Evletro.Common.Util.Basic
{
	using System;
	using System.Globalization;
	using Xamarin.Forms;

	///Binary ARGB ist am performentesten.
	public struct EvletroColor
	{
		private UInt32 _argb;

		public static EvletroColor None = new EvletroColor(0, 0, 0, 0);

		/// <summary>
		/// Components are shifted and added, so each is expected in 0..255; (255, 0x12, 0x34, 0x56)
		/// gives 0xFF123456.
		/// </summary>
		static UInt32 BytesToColor(UInt32 alpha, UInt32 red, UInt32 green, UInt32 blue)
		{
			return (alpha << 24) + (red << 16) + (green << 8) + blue;
		}

		static byte GetByteFromColor(int idx, UInt32 color)
		{
			return (byte) ((color >> (8*idx)) & 0xff);

		}

		public byte Alpha
		{
			get
			{
				return GetByteFromColor(3,_argb);
			}
		}

		public byte Red
		{
			get
			{
				return GetByteFromColor(2, _argb);
			}
		}

		public byte Green
		{
			get
			{
				return GetByteFromColor(1, _argb);
			}
		}

		public byte Blue
		{
			get
			{
				return GetByteFromColor(0, _argb);
			}
		}

		public UInt32 ARGB
		{
			get
			{
				return _argb;
			}
		}

		/// <summary>
		/// Moves alpha to the lowest byte: 0xFF123456 becomes 0x123456FF.
		/// </summary>
		public UInt32 RGBA
		{
			get
			{
				return BytesToColor(Red, Green, Blue, Alpha);
			}
		}

		public UInt32 RGB
		{
			get
			{
				return BytesToColor(0, Red, Green, Blue);
			}
		}

		public EvletroColor(UInt32 alpha,UInt32 red, UInt32 green, UInt32 blue)
		{
			_argb = BytesToColor(alpha, red, green, blue);
		}

		public EvletroColor(UInt32 red, UInt32 green, UInt32 blue)
		{
			_argb = BytesToColor(255, red, green, blue);
		}

		public EvletroColor(UInt32 argb)
		{
			_argb = argb;
		}

		public EvletroColor(Int32 rgb)
		{
			_argb = (UInt32)((0xff << 24) + rgb);
		}

		public static implicit operator EvletroColor(UInt32 argb)
		{
			return new EvletroColor(argb);
		}

		/// <summary>
		/// Integer literals that fit Int32, such as 0x123456, arrive here and gain opaque alpha;
		/// larger ones like 0xFF123456 are UInt32 and are taken as full ARGB.
		/// </summary>
		public static implicit operator EvletroColor(Int32 rgb)
		{
			return new EvletroColor(rgb);
		}

		public static implicit operator Color(EvletroColor c)
		{
			return new Color((double)c.Red/byte.MaxValue, (double)c.Green/byte.MaxValue, (double)c.Blue/byte.MaxValue, (double)c.Alpha /byte.MaxValue);
		}

		public EvletroColor(String hex)
		{
			if(String.IsNullOrEmpty(hex))
			{
				_argb = None.ARGB;
				return;
			}
			
			if (hex.StartsWith("#", StringComparison.InvariantCultureIgnoreCase))
			{
				hex = hex.Substring(1);
			}

			// Parsing runs before the length check, so non-hex characters or a value over 32 bits
			// throw from Parse rather than the ArgumentException below.
			UInt32 color = UInt32.Parse(hex, NumberStyles.HexNumber);

			if (hex.Length == 8 /*RGBA or ARGB*/)
			{
				// The eight digits are taken as ARGB with no reordering.
				_argb = color;
			}
			else if (hex.Length == 6)
			{
				_argb = color + 0xFF000000;
			}
			else if (hex.Length == 4)
			{
				// Four digits are an ARGB shorthand. Multiplying each nibble by 0x11 doubles it,
				// so "F0A3" gives 0xFF00AA33.
				byte a1 = (byte)(Convert.ToByte(hex.Substring(0, 1), 16) * 0x11);
				byte r1 = (byte)(Convert.ToByte(hex.Substring(1, 1), 16) * 0x11);
				byte g1 = (byte)(Convert.ToByte(hex.Substring(2, 1), 16) * 0x11);
				byte b1 = (byte)(Convert.ToByte(hex.Substring(3, 1), 16) * 0x11);

				_argb = BytesToColor(a1, r1,g1, b1);
			}
			else if (hex.Length == 3)
			{
				byte a = 0xFF;
				byte r = (byte)(Convert.ToByte(hex.Substring(0, 1), 16) * 0x11);
				byte g = (byte)(Convert.ToByte(hex.Substring(1, 1), 16) * 0x11);
				byte b = (byte)(Convert.ToByte(hex.Substring(2, 1), 16) * 0x11);
				_argb = BytesToColor(a,r,g,b);
			}
			else
				throw new ArgumentException("Illegal number of characters: Length Without # =" + hex.Length);
		}

		public Boolean IsNone()
		{
			// Only the all-zero value counts, so transparent white is not None.
			return _argb == 0;
		}

		public string ToARGBString(bool leadingHash)
		{
			string hex = "";
			if (leadingHash)
				hex += "#";
			// "X8" keeps leading zeros. For example, 0x00123456 prints as "00123456", so the string
			// always has eight digits.
			hex += ARGB.ToString("X8");
			return hex;
		}

		public string ToRGBAString(bool leadingHash)
		{
			string hex = "";
			if (leadingHash)
				hex += "#";
			hex += RGBA.ToString("X8");
			return hex;
		}

		public override string ToString()
		{
			return String.Format("[EvletroColor: ARGB={0}]", ToARGBString(true));
		}
	}
}
