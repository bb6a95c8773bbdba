using System.Configuration;

namespace Tvsukernel.Properties
{
	/// <summary>User settings of the main window: its position and size, kept between launches (user.config)
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWndLeft
		{
			get { return (double)this["MainWndLeft"]; }
			set { this["MainWndLeft"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWndTop
		{
			get { return (double)this["MainWndTop"]; }
			set { this["MainWndTop"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("785")]
		public double MainWndWidth
		{
			get { return (double)this["MainWndWidth"]; }
			set { this["MainWndWidth"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("535")]
		public double MainWndHeight
		{
			get { return (double)this["MainWndHeight"]; }
			set { this["MainWndHeight"] = value; }
		}
	}
}
