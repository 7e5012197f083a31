/*
 * Supplies a list of file names to an Android list or grid view, one inflated row per name. The
 * adapter holds a reference to the caller's list. SetFiles swaps that list, and Count, GetItem and
 * GetView all read whichever list is current.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Views.Animations;
using System.Collections.Generic;

namespace VeldaTro.Britenix
{
	class ShowFilesAdapter : BaseAdapter
	{
		private Context context;
		private List<string> Files;

		public ShowFilesAdapter(Context context, List<string> Files)
		{
			this.context = context;
			this.Files = Files;
		}
		public void SetFiles(List<string> Files)
		{
			this.Files = Files;
		}
		public override Java.Lang.Object GetItem(int position)
		{
			return Files[position];
		}
		public override long GetItemId(int position)
		{
			// Every row reports id 0, so ids cannot tell rows apart.
			return 0;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			// convertView is not reused; a fresh row is inflated on each call.
			view = LayoutInflater.From(context).Inflate(Resource.Layout.ViewFilesRow, parent, false);
			var tvFile = view.FindViewById<TextView>(Resource.Id.ViewFilesGridRowText);

			tvFile.SetHeight(100);
			tvFile.SetMinimumHeight(100);
			tvFile.Text = Files[position].ToString();
			return view;
		}
		public override int Count
		{
			get
			{
				return Files.Count;
			}
		}
	}
}
