using System;
using System.Web.Services.Protocols;
using NUnit.Framework;

namespace edu.zennelor.ZTestS 
{
	/// <summary>
	/// Summary description for ZTest
	/// </summary>
	public abstract class ZTest
	{
		public string Title;
		private string message;
		private string description;
		public string ID;
		private ZTestLoader ntl;
		private ZCleanUp cleanUp;
		public string Status;

		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = Format(value);
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = Format(value);
			}
		}

		public ZTest(ZTestLoader _ntl, ZCleanUp _cleanUp) 
		{
			ntl = _ntl;
			Status = STATUS.READY;
			// The ID comes from the hash code and is used in element ids and as the session key.
			ID = this.GetHashCode().ToString();
			cleanUp=_cleanUp;
		}

		public void Run() 
		{
			try
			{
				Work();
				Status = STATUS.COMPLETE;
			}
			catch(Exception e)
			{
				string s;
				// SOAP and ZTestException failures show only their message; any other exception
				// shows its full text.
				if(e is SoapException)
					s = e.Message;
				else if(e is ZTestException)
					s = e.Message;
				else
					s = e.ToString();
				Message = s;
				Status = STATUS.FAILED;
			}
			finally
			{
				// Cleanup runs after both success and failure. Its exceptions are swallowed so
				// Status keeps the value set above.
				if(null!=cleanUp)
					try
					{
						cleanUp();
					}
					catch{}
				// A test run by RunGroups reports its end to the loader.
				if(null!=ntl)
					ntl.TestDone(Status);
			}
		}

		// Weird function we use to make strings displayable.
		// Currently just converts slashes, newlines and quotes.
		public static string Format(string s)
		{
			s = s.Replace("\r", "");
			s = s.Replace("\n", "<br>");
			// Backslashes must be doubled before quotes are escaped, or the added escapes would be
			// doubled too. For example, a"b becomes a\'b.
			s = s.Replace("\\", "\\\\");
			s = s.Replace("\"", "'");
			s = s.Replace("'", "\\'");
			return s;
		}

		public abstract void Work();
	}
}
