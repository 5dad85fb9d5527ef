/*
 * Queries a registry web service for resource lists. The endpoint comes from a REG_n app setting,
 * picked by an index kept in the file named by absPath2RegFile, with DEFAULT_REGISTRY as the
 * fallback. When a DS list query fails, CycleActiveReg moves the index on, so the next attempt
 * goes to another configured registry.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;

using net.taltaza.Registry;

namespace net.taltaza {

	public class RegistryTools {
		public const string DEFAULT_REGISTRY = "http://nvo.stsci.edu/voregistry/registryadmin.asmx";
    
		private static RegistryAdmin GetReg() {
			string reg = ReadActiveReg();
			RegistryAdmin admin = new RegistryAdmin();
			admin.Url = reg;
			return admin;
		}

		private static string EscapeLiteral(string val) {
			// Doubles single quotes so that a short name such as O'Hare stays inside its quoted
			// literal as O''Hare; null passes through unchanged.
			return val == null ? val : val.Replace("'", "''");
		}

		public static SimpleResource[] ListSkyNodes() {
			string query = "resourcetype like 'skynode' order by shortname";
			return GetReg().QueryRegistry(query);
		}

		public static DataSet DSListSkyNodes() {
			string query = "resourcetype like 'skynode' order by shortname";
			try {
				return GetReg().DSQueryRegistry(query);
			} catch {
				CycleActiveReg();
				// The original error is dropped; the caller sees only a request to retry, which
				// will go to the next registry.
				throw new Exception("Registry cycled, please try again");
			}
		}

		public static DataSet DSListSIAP() {
			string query = "ResourceType like '%SIAP%' and ResourceType like '%cutout%' and contentlevel like '%research%' order by shortname asc";
			try {
				return GetReg().DSQueryRegistry(query);
			} catch {
				CycleActiveReg();
				throw new Exception("Registry cycled, please try again");
			}
		}

		public static DataSet DSListSomeSkyNodes(string param) {
			string query = "resourcetype like 'skynode' and " + param + " order by shortname";
			return GetReg().DSQueryRegistry(query);
		}

		public static string GetURLForNode(string shortName) {
			string query = "resourcetype like 'skynode' and  shortname like '" + EscapeLiteral(shortName) + "'";
			DataSet ds = GetReg().DSQueryRegistry(query);
			try {
				// An empty result throws on Rows[0] and is reported as a missing URL; a ServiceURL
				// value that is not a string gives null.
				return ds.Tables[0].Rows[0]["ServiceURL"] as string;
			} catch(Exception e) {
				throw new Exception("Could not find url for node " + shortName);
			}
		}
		
		public static SimpleResource GetNode(string shortName) {
			string query = "resourcetype like 'skynode' and  shortname like '" + EscapeLiteral(shortName) + "'";
			try {
				return GetReg().QueryRegistry(query)[0];
			} catch {
				throw new Exception("Could not fetch '" + shortName + "' info from registry.");
			}
		}

		public static DataSet DSGetNode(string shortName) {
			string query = "resourcetype like 'skynode' and  shortname like '" + EscapeLiteral(shortName) + "'";
			return GetReg().DSQueryRegistry(query);
		}

		//piggybacking on portal app settings to avoid more config files.
		public static string ReadActiveReg() {
			string reg = ConfigurationSettings.AppSettings["REG_" + ActiveReg()];
			// Index 2 reads REG_2; a missing value, or one of three characters or fewer, falls
			// back to DEFAULT_REGISTRY.
			return (reg != null && reg.Length > 3 ?reg:DEFAULT_REGISTRY); 
		}

		/// <summary>
		/// The outer catch turns every failure into 0, including the created and reset exceptions
		/// thrown inside, so a missing file or an unreadable index means REG_0 for this call.
		/// </summary>
		private static int ActiveReg() {
			try {
				FileInfo fi = new FileInfo(ConfigurationSettings.AppSettings["absPath2RegFile"]);
				StreamReader sr = null;
				// what if the file is missing
				try {
					sr = fi.OpenText();
				} catch {
					Stream s = fi.Create();
					s.Close();
					throw new Exception("Reg file created, please try again");
				}
				
				// what if the file is written wrongly?
				int ar = -1;
				try {
					ar = Int32.Parse(sr.ReadToEnd());
				} catch {
					ar = -1;
				}
			
				sr.Close();

				// A file that holds -1 is handled like unreadable text and rewritten as 0.
				if(ar == -1) {
					WriteActiveReg(0);
					throw new Exception("Registry reset, please try again"); 
				}
				
				return ar;
			} catch {
				return 0;
			}
		}
		
		private static void WriteActiveReg(int ar) {
			FileInfo fi = new FileInfo(ConfigurationSettings.AppSettings["absPath2RegFile"]);
			StreamWriter sw = fi.CreateText();
			sw.Write(ar.ToString());
			sw.Flush();
			sw.Close();
		}

		public static void CycleActiveReg() {
			int curr = ActiveReg();
			// Counts REG_0, REG_1 and so on up to the first gap. With three keys and index 2, the
			// next index is 3 % 3 = 0; with no keys, the file is left unchanged.
			int count = 0;
			while(ConfigurationSettings.AppSettings["REG_" + count] != null) count++;
			if(count > 0) WriteActiveReg((++curr)%count);
		}
	}
}
