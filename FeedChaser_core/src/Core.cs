using System;
using System.Globalization;

namespace FeedChaser_core
{
	public class Core
	{
		public static string GetFloatPointCharacter()
		{
			return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
		}
		/// <returns>
		/// Convierte un valor real en un formato decimal que se le pase.
		/// </returns>
		/// <exception cref="System.FormatException">
		/// The string does not contain a valid string representation of a number.
		/// </exception>
		public static double parseDoubleValue(string val)
		{
			val=val.Trim();
			
			// Probes the current culture: formatting 1.1 shows whether it uses "." or "," as the
			// decimal separator, so both separators in the input become the local one.
			if (( 1.1.ToString("0.0" ).IndexOf(".") > -1))
			{
				val = val.Replace( "," , "." );
			}
			else
			{
				val = val.Replace( "." , "," );
			}
			
			double result = -1;
			
			try
			{
				// Parses with the current culture, so "1.234,5" style group separators are not
				// supported once swapped.
				result = Double.Parse(val );
			}
			catch(Exception)
			{
				throw new FormatException();
			}
			return result;
		}
		
		public static string PrepareForSave(string str)
		{
			// Escapes line breaks, apostrophes and semicolons so a saved value never splits a
			// record; PrepareStringFromLoad reverses this.
			str=str.Replace("\n","<n>");
			str=str.Replace("\r","<r>");
			str=str.Replace("\'","<highcomma>");
			str=str.Replace(";","<simicolon>");
			return str;
		}
		
		public static string PrepareForSave(double val)
		{
			// Always writes "." as separator, e.g. 3,5 under a comma culture becomes "3.5".
			return val.ToString().Replace(",",".");
		}
		
		public static string PrepareForSave(bool val)
		{
			if (val==true)
				return "1";
			else
				return "0";
		}
		
		public static string PrepareForSave(DateTime dt)
		{
			// Builds fixed-width yyyyMMddHHmmss, e.g. 2024-03-07 09:05:02 gives "20240307090502";
			// a year below 1000 yields fewer than four digits.
			string S;
			
			S=dt.Year.ToString();
			
			if (dt.Month<10)
				S+="0"+dt.Month.ToString();
			else
				S+=dt.Month.ToString();
				
			if (dt.Day<10)
				S+="0"+dt.Day.ToString();
			else
				S+=dt.Day.ToString();
				
			if (dt.Hour<10)
				S+="0"+dt.Hour.ToString();
			else
				S+=dt.Hour.ToString();
				
			if (dt.Minute<10)
				S+="0"+dt.Minute.ToString();
			else
				S+=dt.Minute.ToString();
				
			if (dt.Second<10)
				S+="0"+dt.Second.ToString();
			else
				S+=dt.Second.ToString();
				
			return S;
		}
		
		public static string PrepareStringFromLoad(string str)
		{
			string aux=str;
			// Strips surrounding single quotes before unescaping.
			aux=aux.Trim('\'');
			
			aux=aux.Replace("<n>","\n");
			aux=aux.Replace("<r>","\r");
			aux=aux.Replace("<highcomma>","'");
			aux=aux.Replace("<simicolon>",";");
			return  aux ;
		}
		
		/// <returns>
		/// Convierte un valor real en un formato decimal que se le pase.
		/// </returns>
		public static double PrepareDoubleFromLoad(string str)
		{
			
			try
			{
				// Swaps the saved "." back to the local separator before parsing.
				str=str.Replace(".",GetFloatPointCharacter());
				return  Double.Parse(str);
				
			}
			catch(Exception)
			{
				throw new FormatException();
			}
		}
		
		public static bool PrepareBoolFromLoad(string str)
		{
			// Only "1" means true; any other text reads as false.
			if (str.Trim().CompareTo("1")==0)
				return true;
			else
				return false;
		}
		
		/// <returns>
		/// Convierte una cadena en un número entero.
		/// </returns>
		public static int PrepareIntegerFromLoad(string str)
		{
			
			try
			{
				return int.Parse(str.Trim());
				
			}
			catch(Exception)
			{
				throw new FormatException();
			}
		}
		
		public static DateTime PrepareDateTimeFromLoad(string str)
		{
			// On any malformed or short input the current time is returned instead of an error.
			DateTime dt=DateTime.Now;
			
			try
			{
				int year=int.Parse(str.Substring(0,4));
				int month=int.Parse(str.Substring(4,2));
				int day=int.Parse(str.Substring(6,2));
				int hour=int.Parse(str.Substring(8,2));
				int min=int.Parse(str.Substring(10,2));
				int sec=int.Parse(str.Substring(12,2));
				
				dt=new DateTime(year,month,day,hour,min,sec);
			}
			catch(Exception)
			{
				//Error de fecha, se deja la fecha del dia por defecto
			}
			
			return dt;
		}
	}
}
