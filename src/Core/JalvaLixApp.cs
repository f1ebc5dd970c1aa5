/*
 * Holds process-wide session state in static properties: the account, a user context built from
 * it, and a sync service bound to that context. InitializeJalvaLixAccount must run before
 * InitializeUser, which throws when the user or account is null. IsInitialized is true only once
 * both the account and the user context are set. InitializeUser tears down any earlier sync
 * service, builds a new UserContext with fresh SessionState, and resolves a sync service for it.
 * It then purges expired local data. Clear drops the sync service, the context and the account.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core
{
    public static class JalvaLixApp
    {
        static readonly ILog log = LogManager.GetLogger(typeof(JalvaLixApp));

        private static JalvaLixAccount JalvaLixAccount { get; set; }

        public static UserContext UserContext { get; private set; }

        public static ISyncService SyncService { get; private set; }

        public static DeepLink DeepLink { get; set; }

        public static bool HasDeepLink
        {
            get { return DeepLink != null; }
        }

        public static bool IsInitialized()
        {
            return JalvaLixAccount != null && UserContext != null;
        }

        public static void InitializeUser(User user)
        {
			// The account must be set through InitializeJalvaLixAccount before a user can be
			// initialized.
			Throw.IfAnyNull(() => user, () => JalvaLixAccount);

            log.Debug("Intializing JalvaLixApp with User {0}", user.Username);

            ClearSyncService();

            UserContext = new UserContext(JalvaLixAccount, user) { SessionState = new SessionState() };
            // The override key "userContext" is matched by name against the sync service
            // constructor's parameter.
            SyncService = TinyIoCContainer.Current.Resolve<ISyncService>(new NamedParameterOverloads
            {
                {"userContext", UserContext}
            });

            var actionContext = new ActionContext(UserContext);
            var localStorageService = TinyIoCContainer.Current.Resolve<ILocalStorageService>();
            localStorageService.PurgeExpiredData(actionContext);
        }

        public static void InitializeJalvaLixAccount(JalvaLixAccount jalvaLixAccount)
        {
            // Setting a new account does not rebuild an existing UserContext; InitializeUser must
            // be called again for that.
            JalvaLixAccount = jalvaLixAccount;
        }

        public static void Clear()
        {
            log.Debug("JalvaLixApp Clear called.");
            ClearSyncService();
            UserContext = null;
            JalvaLixAccount = null;
        }

        private static void ClearSyncService()
        {
            log.Debug("JalvaLixApp ClearSyncService called.");
            // The old service is unsubscribed and its handlers are cleared before the reference is
            // dropped. With no service, this only sets null.
            if (SyncService != null)
            {
                SyncService.Unsubscribe();
                SyncService.ClearEventHandlers();
            }

            SyncService = null;
        }
    }
}
