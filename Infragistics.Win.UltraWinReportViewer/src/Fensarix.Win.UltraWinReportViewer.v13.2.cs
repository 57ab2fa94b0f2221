/*
 * Holds compile-time string constants naming the viewer assembly, its title, its designer assembly
 * and designer namespace, and a base description, so attribute arguments can reference these
 * names.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class WinFormsViewerLocalAssemblyRef
{
	public const string AssemblyTitle = "Fensarix.Win.UltraWinReportViewer.v13.2";

	internal const string AssemblyName = "Fensarix.Win.UltraWinReportViewer.v13.2";

	internal const string DesignerNamespace = "Infragistics.Win.UltraWinReportViewer.Design";

	internal const string DesignerAssemblyName = "Fensarix.Win.UltraWinReportViewer.v13.2.Design";

	internal const string DesignerAssemblyTitle = "Fensarix.Win.UltraWinReportViewer.v13.2.Design";

	/// <summary>
	/// Base text for the assembly description; being const, it can appear directly in attribute
	/// arguments.
	/// </summary>
	internal const string AssemblyDescriptionBase = "UltraWinReportViewer for .NET 4";
}
