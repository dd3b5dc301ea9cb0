/*
 * Supplies an IComponent whose three handlers do nothing and return success, so a subclass
 * overrides only the callbacks it needs.
 */
namespace BriroVio.Middleware.System
{
	public class ComponentAdapter : IComponent
	{
		public virtual StatusCode OnResponse( HeapMessage message )
		{
			return StatusCode.StatusCodeSuccess;
		}

		public virtual StatusCode OnRequest( HeapMessage message )
		{
			return StatusCode.StatusCodeSuccess;
		}

		public virtual StatusCode OnMessage( HeapMessage message )
		{
			return StatusCode.StatusCodeSuccess;
		}
	}
}
