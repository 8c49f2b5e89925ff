/*
 * Exposes the application-scoped service URL through one shared Default instance, wrapped by
 * Synchronized for thread-safe access; without a configured value, the DefaultSettingValue
 * applies.
 */
using System.Configuration;

namespace CADLibKernel.Properties
{
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[ApplicationScopedSetting]
		[SpecialSetting(SpecialSetting.WebServiceUrl)]
		[DefaultSettingValue("http://localhost:8090/CADLibService/ObjectUpdateService.asmx")]
		public string CADLibKernel_ObjectUpdateService_ObjectUpdateService => (string)this["CADLibKernel_ObjectUpdateService_ObjectUpdateService"];
	}
}
