/*
 * Reads an assembly's name, version and descriptive attributes into read-only fields when
 * constructed. The static Fx instance describes the assembly that contains this class.
 */
using System;
using System.Reflection;

namespace JsonFx
{
	public sealed class About
	{
		public readonly Version Version;
		public readonly string FullName;
		public readonly string Name;
		public readonly string Configuration;
		public readonly string Copyright;
		public readonly string Title;
		public readonly string Description;
		public readonly string Company;

		public About(Assembly assembly)
		{
			var assemblyName = assembly.GetName();
			this.FullName = assembly.FullName;
			this.Version = assemblyName.Version;
			this.Name = assemblyName.Name;

			// Each descriptive attribute is looked up the same way. When an attribute is absent,
			// its field becomes String.Empty rather than null, so callers can use the text
			// directly.
			var copyright = Attribute.GetCustomAttribute(
				assembly, typeof(AssemblyCopyrightAttribute))
				as AssemblyCopyrightAttribute;
			this.Copyright = (copyright != null) ?
				copyright.Copyright : String.Empty;

			AssemblyDescriptionAttribute descr = Attribute.GetCustomAttribute(
				assembly, typeof(AssemblyDescriptionAttribute))
				as AssemblyDescriptionAttribute;
			this.Description = (descr != null) ? descr.Description : String.Empty;

			AssemblyTitleAttribute title = Attribute.GetCustomAttribute(
				assembly, typeof(AssemblyTitleAttribute))
				as AssemblyTitleAttribute;
			this.Title = (title != null) ? title.Title : String.Empty;

			AssemblyCompanyAttribute company = Attribute.GetCustomAttribute(
				assembly, typeof(AssemblyCompanyAttribute))
				as AssemblyCompanyAttribute;
			this.Company = (company != null) ? company.Company : String.Empty;
			
			AssemblyConfigurationAttribute config = Attribute.GetCustomAttribute(
				assembly, typeof(AssemblyConfigurationAttribute))
				as AssemblyConfigurationAttribute;
			this.Configuration = (config != null) ? config.Configuration : String.Empty;
		}

		/// <summary>
		/// Built once during type initialization from this class's own assembly.
		/// </summary>
		static public readonly About Fx = new About(typeof(About).Assembly);
	}
}
