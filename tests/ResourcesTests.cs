using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using VELMEVIK.Properties;
using Xunit;

namespace Tests
{
	public class ResourcesTests
	{
		/// <summary>
		/// Mono can't make Resources' own ResourceManager: its constructor reads the assembly's
		/// attributes, and ThemeInfo lives in PresentationFramework. This one reads the same
		/// compiled resources without the culture fallback, so each property getter looks its key
		/// up in them.
		/// </summary>
		class CompiledResources : ResourceManager
		{
			readonly ResourceSet set;

			public CompiledResources(Assembly assembly)
			{
				set = new ResourceSet(assembly.GetManifestResourceStream("VELMEVIK.Properties.Resources.resources"));
			}

			public override string GetString(string name, CultureInfo culture)
			{
				return set.GetString(name);
			}
		}

		[Fact]
		public void EveryStringPropertyHasAText()
		{
			typeof(Resources).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new CompiledResources(typeof(Resources).Assembly));

			var properties = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToList();
			Assert.True(properties.Count > 100);
			Assert.Empty(properties.Where(p => string.IsNullOrEmpty((string)p.GetValue(null))).Select(p => p.Name));
		}
	}
}
