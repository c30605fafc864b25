/*
 * Wrapper whose CurrentUser property reads CurrentUserRetriever.Instance.CurrentUser on every
 * access, holding no user of its own.
 */
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;
using Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure;

namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
    public class UsernameRetriever
    {
        public UsernameRetriever()
        {
        }

        public ICurrentUser CurrentUser
        {
            get
            {
                return CurrentUserRetriever.Instance.CurrentUser;
            }
        }
    }
}
