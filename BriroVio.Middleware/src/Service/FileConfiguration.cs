/*
 * Holds string constants naming a file location key, a service element, and that element's
 * serviceId, url and id attributes.
 */
namespace BriroVio.Middleware.Service
{
	/// <summary>
	/// Summary description for FileConfiguration.
	/// </summary>
	public class FileConfiguration
	{
		public const string FileLocation = "file_location";

		public const string ElementService = "service";
		public const string AttributeServiceId = "serviceId";
		public const string AttributeServiceUrl = "url";

        public const string AttributeId = "id";
	}
}
