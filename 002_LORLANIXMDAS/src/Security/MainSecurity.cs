/*
 * Exposes the current user's permission levels, all read from the first row of the view that the
 * data access object returns. Each level is available both as a g_SecurityLevels value and as
 * yes/no flags, which compare the numeric level against fixed thresholds.
 */
using System;
using System.Data;
using System.Windows.Forms;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.Security
{

	/// <summary>
	/// Derives from the global variables class, which holds the g_SecurityLevels enum used by the
	/// level properties.
	/// </summary>
	public class MainSecurity : Global.M20GlobalVaribles
	{
		private MainDataAccess dst1;
		private DataView dvSecurity = new DataView();
		
		public MainSecurity()
		{
			
		}

		/// <summary>
		/// Write-only, and the only place dvSecurity is filled, so it must be set before any getter
		/// is read; until then the view is the empty one from the field initializer.
		/// </summary>
		public MainDataAccess ControlDataStorage
		{	
			set
			{
				dst1 =  value;
				dvSecurity = dst1.GetUserSecurity();
			}
		}

		// Security Levels for MDAS
		public Global.M20GlobalVaribles.g_SecurityLevels MDAS_AccessLevel
		{
			get
			{
				// The cell goes through ToString, so a DBNull cell becomes "" and Convert.ToInt16
				// throws FormatException instead of returning a level.
				return (Global.M20GlobalVaribles.g_SecurityLevels)Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString());
			}
		}

		public Global.M20GlobalVaribles.g_SecurityLevels MDAS_LayerAccessLevel
		{
			get
			{
				return (Global.M20GlobalVaribles.g_SecurityLevels)Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString());
			}
		}

		public Global.M20GlobalVaribles.g_SecurityLevels MDAS_PrivacyAccessLevel
		{
			get
			{
				return (Global.M20GlobalVaribles.g_SecurityLevels)Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString());
			}
		} 
        

		public bool MDAS_CanAccessMDAS
		{
			get
			{
				// PermitDAS thresholds rise one per right: 2 access, 3 save, 4 add, 5 print, 6
				// export; a level of 4 can access, save and add records but not print or export.
				return Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 2;
			}
		}

		public bool MDAS_CanSaveRecord
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 3;
			}
		}

		public bool MDAS_CanAddRecord
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 4;
			}
		}

		public bool MDAS_CanPrint
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 5;
			}
		}

		public bool MDAS_CanExport
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 6;
			}
		}

		public bool MDAS_CanSaveLayer
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 3;
			}
		}

		public bool MDAS_CanAddLayer
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 4;
			}
		}

        // Do they have the authority to delete a layer
		public bool MDAS_CanDeleteLayer
		{
			get
			{
				// Uses the same threshold as MDAS_CanSaveLayer, so every user who can save a layer
				// can also delete one.
				return Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 3;
			}
		}

		// Can save privacy layer 
		public bool MDAS_CanSavePrivacyLayer
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 3;
			}
		}
	
		// Can Add privacy layer.
		public bool MDAS_CanAddPrivacyLayer
		{
			get
			{
				return Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 4;
			}
		}

		// Can Delete a privacy layer
		public bool MDAS_CanDeletePrivacyLayer
		{
			get
			{
				// Shares threshold 3 with MDAS_CanSavePrivacyLayer.
				return Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 3;
			}
		} 

		public bool MDAS_CanLockRecord
		{
			get
			{
				// An equality test rather than a threshold: only the value 1 grants record
				// locking.
				return Convert.ToInt16(dvSecurity[0]["MDASRecordLock"].ToString()) == 1;
			}
		}

		/// <summary>
		/// Return user name and initial
		/// </summary>
		public string M20_UserDescription
		{
			get
			{
				// Returned as text with no numeric conversion.
				return dvSecurity[0]["UserDescription"].ToString();
			}
		}
	}
}
