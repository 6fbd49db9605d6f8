/*
 * Event arguments that carry one settable string value, read and written through RawValue.
 */
using System;
using System.Windows.Forms;


namespace LORLANIX.MDAS.Global
{
	class RawDataEventArgs : EventArgs
	{
		public RawDataEventArgs(string value)
		{
			mRValue = value;
		}

		public string RawValue
		{
			get
			{
				return mRValue;
			}
			set
			{
				mRValue = value;
			}
		}

		string mRValue;
	}
}
