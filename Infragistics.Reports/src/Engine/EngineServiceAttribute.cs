using System;
using System.ComponentModel.Composition;
using Infragistics.Reports.Engine;

namespace Infragistics.Reports.Engine
{
	/// <summary>
	/// Specifies that the exported type is a service used by the report engines.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	[MetadataAttribute]
	sealed class EngineServiceAttribute : ExportAttribute
	{
		#region Constructor
		/// <summary>
		/// Initalizes a new instance of the EngineServiceAttribute class.
		/// </summary>
		/// <param name="serviceType">Type of the service to be exported.</param>
		public EngineServiceAttribute( Type serviceType )
			: base( typeof( IEngineService ) )
		{
			// Every service is exported under the IEngineService contract. Because of
			// MetadataAttribute, ServiceType and EngineMode travel as export metadata, which lets
			// importers choose among those exports.
			this.ServiceType = serviceType;
			// Zero is the mode recorded when no EngineMode is given.
			this.EngineMode = 0;
		}

		/// <summary>
		/// Initalizes a new instance of the EngineServiceAttribute class.
		/// </summary>
		/// <param name="engineMode">The mode this service will be resolved in.</param>
		/// <param name="serviceType">Type of the service.</param>
		public EngineServiceAttribute( Type serviceType, EngineMode engineMode )
			: base( typeof( IEngineService ) )
		{
			this.ServiceType = serviceType;
			// The mode is stored as an int, the same form as the zero default above.
			this.EngineMode = (int)engineMode;
		}
		#endregion //Constructor

		#region EventType
		/// <summary>
		/// Gets or sets the type of the exported service.
		/// </summary>
		public Type ServiceType { get; set; }
		#endregion //EventType

		#region EngineMode
		/// <summary>
		/// Determines the engine type the service will be exported for.
		/// </summary>
		public int EngineMode { get; set; }
		#endregion //EngineMode
	}
}
