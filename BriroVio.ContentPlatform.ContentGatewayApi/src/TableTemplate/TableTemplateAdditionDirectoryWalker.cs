/*
 * A directory walker that takes a TableTemplateList in its constructor but keeps no state and
 * overrides nothing, so walking with it behaves exactly as the base DirectoryWalker does.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FileSystem;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.XmlHelper;

namespace BriroVio.ContentPlatform.ContentGatewayApi.TableTemplate
{
	internal class TableTemplateAdditionDirectoryWalker : DirectoryWalker
	{
        #region Constructors/Destructors
		internal TableTemplateAdditionDirectoryWalker(TableTemplateList list)
			: base()
		{

		}

        #endregion

    }
}
