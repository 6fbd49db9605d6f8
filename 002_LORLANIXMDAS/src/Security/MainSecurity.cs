using System;
using System.Data;
using System.Windows.Forms;
using LORLANIX.MDAS.Data_Access;

namespace LORLANIX.MDAS.Security
{

	/// <summary>
	/// Reads one user's permission row from the data access object. Each check reads row 0 of that
	/// view, so it must hold at least one row before any property is read.
	/// </summary>
	public class MainSecurity : Global.M20GlobalVaribles
	{
		private MainDataAccess dst1;
		private DataView dvSecurity = new DataView();
		
		public MainSecurity()
		{
			
		}

		public MainDataAccess ControlDataStorage
		{	
			set
			{
				dst1 =  value;
				// Loads the security view once, when storage is attached. Later changes to the
				// user's permissions are not seen until this setter runs again.
				dvSecurity = dst1.GetUserSecurity();
			}
		}

		// Security Levels for MDAS
		public Global.M20GlobalVaribles.g_SecurityLevels MDAS_AccessLevel
		{
			get
			{
				// Casts the stored number straight to the enum. A value with no matching enum
				// member still comes back, undetected.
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
				bool Value = false;
				// The PermitDAS levels are cumulative: 2 grants access, 3 save, 4 add, 5 print, 6
				// export. A user at 4, for example, can access, save and add, but cannot print or
				// export.
				if (Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 2) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanSaveRecord
		{
			get
			{
				bool Value = false;
				if (Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 3) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanAddRecord
		{
			get
			{
				bool Value = false;
                if (Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 4) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanPrint
		{
			get
			{
				bool Value = false;
                if (Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 5) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanExport
		{
			get
			{
				bool Value = false;
                if (Convert.ToInt16(dvSecurity[0]["PermitDAS"].ToString()) >= 6) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanSaveLayer
		{
			get
			{
				bool Value = false;
                // Save and delete of a layer both need level 3, while adding needs 4.
                if (Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 3) Value = true;
				return Value;
			}
		}

		public bool MDAS_CanAddLayer
		{
			get
			{
				bool Value = false;
                if (Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 4) Value = true;
				return Value;
			}
		}

        // Do they have the authority to delete a layer
		public bool MDAS_CanDeleteLayer
		{
			get
			{
				bool Value = false;
				if (Convert.ToInt16(dvSecurity[0]["PermitMDASLayer"].ToString()) >= 3) Value = true;
				return Value;
			}
		}

		// Can save privacy layer 
		public bool MDAS_CanSavePrivacyLayer
		{
			get
			{
				bool Value = false;
                // The privacy thresholds match the layer thresholds: 3 to save or delete, 4 to
                // add.
                if (Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 3) Value = true;
				return Value;
			}
		}
	
		// Can Add privacy layer.
		public bool MDAS_CanAddPrivacyLayer
		{
			get
			{
				bool Value = false;
                if (Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 4) Value = true;
				return Value;
			}
		}

		// Can Delete a privacy layer
		public bool MDAS_CanDeletePrivacyLayer
		{
			get
			{
				bool Value = false;
				if (Convert.ToInt16(dvSecurity[0]["PermitMDASPrivacy"].ToString()) >= 3) Value = true;
				return Value;
			}
		} 

		public bool MDAS_CanLockRecord
		{
			get
			{
				bool Value = false;
				// This flag is an exact match on 1, not a threshold. Any other value, 2 included,
				// denies locking.
				if (Convert.ToInt16(dvSecurity[0]["MDASRecordLock"].ToString()) == (short)1) Value = true;
				return Value;
			}
		}

		/// <summary>
		/// Return user name and initial
		/// </summary>
		public string M20_UserDescription
		{
			get
			{
				return dvSecurity[0]["UserDescription"].ToString();
			}
		}
	}
}
