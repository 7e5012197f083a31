// Stand-in for Android: the layout pass. On the device's fixed screen (1080 x 1920 px) every line
// of text is 60 px high and 24 px per character wide; vertical containers stack their children,
// horizontal ones share the width, other containers lay their children over each other; padding,
// fixed sizes, match_parent, layout_weight and a scroll view's fillViewport are honoured.
using System;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    internal static class LayoutPass
    {
        internal const int LineHeight = 60;
        internal const int CharWidth = 24;
        /// <summary>The room a check box or radio button's box takes beside its text.</summary>
        internal const int CompoundBoxWidth = 96;
        /// <summary>A picture is shown this high.</summary>
        internal const int PictureHeight = 400;
        /// <summary>A date or time picker's height.</summary>
        internal const int PickerHeight = 3 * LineHeight;
        internal const int Unbounded = -1;

        /// <summary>
        /// Measures the view within the room its parent offers (height Unbounded inside a scroll
        /// view) and sets its Width, Height and IsLaidOut; exactHeight, when not negative, is
        /// the height the parent gives it.
        /// </summary>
        internal static void Measure(View v, int availWidth, int availHeight, int exactHeight = -1)
        {
            if (v.Visibility == ViewStates.Gone)
                return;
            int lpWidth = v.LayoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent;
            int lpHeight = v.LayoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent;
            int padH = v.PaddingLeftPx + v.PaddingRightPx;
            int padV = v.PaddingTopPx + v.PaddingBottomPx;

            int width = lpWidth >= 0 ? lpWidth : availWidth;
            if (lpWidth == ViewGroup.LayoutParams.WrapContent && v is TextView tv && !(v is EditText))
                width = Math.Min(availWidth, TextWidth(tv) + padH);
            int innerWidth = Math.Max(0, width - padH);

            int height;
            if (exactHeight >= 0)
                height = exactHeight;
            else if (v is TextView fixedText && fixedText.FixedHeightPx >= 0)
                height = fixedText.FixedHeightPx;
            else if (lpHeight >= 0)
                height = lpHeight;
            else if (lpHeight == ViewGroup.LayoutParams.MatchParent && availHeight != Unbounded)
                height = availHeight;
            else
                height = -1;

            int innerHeight = height >= 0 ? Math.Max(0, height - padV)
                : availHeight == Unbounded ? Unbounded : Math.Max(0, availHeight - padV);
            int content = MeasureContent(v, innerWidth, innerHeight);
            if (height < 0)
                height = content + padV;
            height = Math.Max(height, v.MinimumHeightPx);

            v.Width = width;
            v.Height = height;
            v.IsLaidOut = true;
        }

        /// <summary>Measures the children and gives the height of the content, padding left out.</summary>
        private static int MeasureContent(View v, int innerWidth, int innerHeight)
        {
            switch (v)
            {
                case ListView lv:
                    return lv.MakeRows().Sum(row =>
                    {
                        Measure(row, innerWidth, Unbounded);
                        return row.Visibility == ViewStates.Gone ? 0 : row.Height;
                    });
                case DatePicker _:
                case TimePicker _:
                    return PickerHeight;
                case ScrollView sv:
                    int tallest = 0;
                    foreach (View child in Visible(sv))
                    {
                        Measure(child, innerWidth, Unbounded);
                        if (sv.FillViewport && innerHeight != Unbounded && child.Height < innerHeight)
                            Measure(child, innerWidth, Unbounded, innerHeight);
                        tallest = Math.Max(tallest, child.Height);
                    }
                    return tallest;
                case LinearLayout ll when ll.Orientation == Orientation.Vertical:
                    return MeasureVertical(ll, innerWidth, innerHeight);
                case LinearLayout row:
                    View[] cells = Visible(row);
                    int rowHeight = 0;
                    foreach (View child in cells)
                    {
                        Measure(child, cells.Length > 0 ? innerWidth / cells.Length : innerWidth, innerHeight);
                        rowHeight = Math.Max(rowHeight, child.Height);
                    }
                    return rowHeight;
                case ViewGroup group:
                    int highest = 0;
                    foreach (View child in Visible(group))
                    {
                        Measure(child, innerWidth, innerHeight);
                        highest = Math.Max(highest, child.Height);
                    }
                    return highest;
                case CompoundButton cb:
                    return Lines(cb.DisplayText, innerWidth - CompoundBoxWidth) * LineHeight;
                case TextView tv:
                    return Lines(tv.DisplayText.Length > 0 ? tv.DisplayText : tv.Hint ?? "", innerWidth) * LineHeight;
                case ImageView iv:
                    return iv.Bitmap != null ? PictureHeight : 0;
                case ProgressBar _:
                    return LineHeight;
                default:
                    return 0;
            }
        }

        /// <summary>Stacks the children; match_parent takes what is left, weights share the rest.</summary>
        private static int MeasureVertical(LinearLayout ll, int innerWidth, int innerHeight)
        {
            View[] children = Visible(ll);
            int used = 0;
            float weights = 0;
            foreach (View child in children)
            {
                float weight = child.LayoutParameters?.WeightValue ?? 0;
                if (weight > 0 && innerHeight != Unbounded)
                {
                    weights += weight;
                    continue;
                }
                Measure(child, innerWidth, innerHeight == Unbounded ? Unbounded : Math.Max(0, innerHeight - used));
                used += child.Height;
            }
            if (weights > 0)
            {
                int spare = Math.Max(0, innerHeight - used);
                foreach (View child in children.Where(c => (c.LayoutParameters?.WeightValue ?? 0) > 0))
                {
                    Measure(child, innerWidth, Unbounded, (int)(spare * child.LayoutParameters.WeightValue / weights));
                    used += child.Height;
                }
            }
            return used;
        }

        private static View[] Visible(ViewGroup group)
        {
            return group.ChildViews.Where(c => c.Visibility != ViewStates.Gone).ToArray();
        }

        private static int Lines(string text, int width)
        {
            int perLine = Math.Max(1, width / CharWidth);
            return text.Split('\n').Sum(part => Math.Max(1, (part.Length + perLine - 1) / perLine));
        }

        private static int TextWidth(TextView tv)
        {
            string text = tv.DisplayText.Length > 0 ? tv.DisplayText : tv.Hint ?? "";
            int longest = text.Split('\n').Max(part => part.Length);
            return longest * CharWidth + (tv is CompoundButton ? CompoundBoxWidth : 0);
        }
    }
}
