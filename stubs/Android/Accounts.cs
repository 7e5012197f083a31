// Stand-in for Android: Android.Accounts. The device has no accounts.
using Android.Content;

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public string Name { get; }
    }

    public class AccountManager : Java.Lang.Object
    {
        private AccountManager()
        {
        }

        public static AccountManager Get(Context context)
        {
            return new AccountManager();
        }

        public Account[] GetAccounts()
        {
            // Always empty here; Android returns the accounts the app may see.
            return new Account[0];
        }
    }
}
