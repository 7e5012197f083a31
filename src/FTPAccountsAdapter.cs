/*
 * Supplies the account list view with one row per FTPAccount, showing the GetAccountShow label in
 * the ftpaccounts layout.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System.Collections.Generic;

    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using JavaObject = Java.Lang.Object;

    class FTPAccountsAdapter : BaseAdapter
    {
        private Context context;
        List<FTPAccount> accounts;

        public FTPAccountsAdapter(Context context, List<FTPAccount> accounts)
        {
            this.context = context;
            // Keeps the caller's list reference, so a new adapter is needed whenever the caller
            // replaces its list.
            this.accounts = accounts;
        }
        public override JavaObject GetItem(int position)
        {
            // Returns the position itself, not the account.
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A new row is inflated on every call; convertView is not reused.
            view = LayoutInflater.From(context).Inflate(Resource.Layout.ftpaccounts, parent, false);

            TextView txtName = view.FindViewById<TextView>(Resource.Id.txtFTPAccount);
            txtName.Text = GetAccountShow(accounts[position]);

            return view;
        }

        #region Properties
        public override int Count
        {
            get { return accounts.Count; }
        }
        /// <summary>
        /// The label is the note followed by the user in brackets: note Home with user admin gives
        /// "Home (admin)"; with no note it is " (admin)", leading space included.
        /// </summary>
        public static string GetAccountShow(FTPAccount acc)
        {
            var strAccountShow = "";
            if (!string.IsNullOrEmpty(acc.FtpNote))
            {
                strAccountShow = acc.FtpNote;
            }
            strAccountShow += " (" + acc.FtpUser + ")";
            return strAccountShow;
        }
        #endregion Properties
    }
}
