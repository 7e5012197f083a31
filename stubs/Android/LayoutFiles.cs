// Stand-in for Android: the layout inflater's work. Reads Resources/layout/NAME.xml from the
// app's output folder and builds a view for each element by its tag, taking id, text, hint,
// visibility, orientation, sizes and padding from the attributes. Ids and layout names come from
// the resource designer class (_Microsoft.Android.Resource.Designer.ResourceConstant).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    internal static class LayoutFiles
    {
        /// <summary>Pixels per dp (and per sp) on the device's screen.</summary>
        internal const int Density = 3;

        private const string DesignerClass = "_Microsoft.Android.Resource.Designer.ResourceConstant";

        private static readonly object sync = new object();
        private static Dictionary<int, string> idNames;
        private static Dictionary<string, int> idValues;
        private static Dictionary<int, string> layoutNames;
        private static int nextGeneratedId = 0x7f7f0000;

        internal static View Inflate(Context context, int layoutId)
        {
            // Gives a bare TextView with no id, padding or minimum height; Android's
            // simple_list_item_1 gives a TextView with id text1 and those set.
            if (layoutId == Android.Resource.Layout.SimpleListItem1)
                return new TextView(context);
            // An unknown layout id throws InvalidOperationException here, and a missing file
            // FileNotFoundException; Android throws Resources.NotFoundException.
            string name = LayoutName(layoutId)
                ?? throw new InvalidOperationException("No layout resource with id " + layoutId);
            string path = LayoutPath(name)
                ?? throw new FileNotFoundException("Layout file not found: Resources/layout/" + name + ".xml", name + ".xml");
            XElement root = XDocument.Load(path).Root;
            return Build(context, root);
        }

        /// <summary>The name of an id (from @+id/NAME), or null when the id has none.</summary>
        internal static string IdName(int id)
        {
            Load();
            lock (sync)
                return idNames.TryGetValue(id, out string name) ? name : null;
        }

        internal static string LayoutName(int layoutId)
        {
            Load();
            return layoutNames.TryGetValue(layoutId, out string name) ? name : null;
        }

        private static string LayoutPath(string name)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "layout");
            string exact = Path.Combine(folder, name + ".xml");
            if (File.Exists(exact))
                return exact;
            if (!Directory.Exists(folder))
                return null;
            return Directory.GetFiles(folder, "*.xml")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        private static int IdValue(string name)
        {
            Load();
            lock (sync)
            {
                if (!idValues.TryGetValue(name, out int id))
                {
                    // An id that the designer class lacks can still be named in a layout file.
                    id = nextGeneratedId++;
                    idValues[name] = id;
                    idNames[id] = name;
                }
                return id;
            }
        }

        private static void Load()
        {
            lock (sync)
            {
                if (idNames != null)
                    return;
                idNames = new Dictionary<int, string>();
                idValues = new Dictionary<string, int>();
                layoutNames = new Dictionary<int, string>();
                Type designer = typeof(LayoutFiles).Assembly.GetType(DesignerClass)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(DesignerClass)).FirstOrDefault(t => t != null);
                if (designer == null)
                    return;
                foreach (FieldInfo f in Constants(designer, "Id"))
                {
                    int value = (int)f.GetValue(null);
                    idValues[f.Name] = value;
                    idNames.TryAdd(value, f.Name);
                }
                foreach (FieldInfo f in Constants(designer, "Layout"))
                    layoutNames.TryAdd((int)f.GetValue(null), f.Name);
            }
        }

        private static IEnumerable<FieldInfo> Constants(Type designer, string nested)
        {
            Type type = designer.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic);
            if (type == null)
                return Enumerable.Empty<FieldInfo>();
            return type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int));
        }

        private static View Build(Context context, XElement element)
        {
            string tag = element.Name.LocalName;
            tag = tag.Substring(tag.LastIndexOf('.') + 1);
            // Any other tag, include and merge too, becomes a plain ViewGroup here; Android's
            // inflater expands include and merge and throws InflateException for a class it cannot
            // find.
            View view = tag switch
            {
                "LinearLayout" => new LinearLayout(context),
                "RadioGroup" => new RadioGroup(context),
                "RelativeLayout" => new RelativeLayout(context),
                "FrameLayout" => new FrameLayout(context),
                "ScrollView" => new ScrollView(context),
                "ListView" => new ListView(context),
                "TextView" => new TextView(context),
                "Button" => new Button(context),
                "EditText" => new EditText(context),
                "CheckBox" => new CheckBox(context),
                "RadioButton" => new RadioButton(context),
                "ProgressBar" => new ProgressBar(context),
                "ImageView" => new ImageView(context),
                "VideoView" => new VideoView(context),
                "DatePicker" => new DatePicker(context),
                "TimePicker" => new TimePicker(context),
                "View" => new View(context),
                _ => new ViewGroup(context),
            };

            // A missing layout_width or layout_height falls back to match_parent or wrap_content;
            // Android throws when either is absent.
            var lp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            int padding = -1, paddingLeft = -1, paddingTop = -1, paddingRight = -1, paddingBottom = -1;
            // Attributes match by local name only, so tools: attributes take effect too, and
            // @string references are used as literal text where Android resolves them.
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id":
                        int slash = value.IndexOf('/');
                        view.Id = IdValue(slash >= 0 ? value.Substring(slash + 1) : value);
                        break;
                    case "text":
                        if (view is TextView tv)
                            tv.Text = value;
                        break;
                    case "hint":
                        if (view is TextView hv)
                            hv.Hint = value;
                        break;
                    case "checked":
                        if (view is CompoundButton cb)
                            cb.Checked = value == "true";
                        break;
                    case "visibility":
                        view.Visibility = value switch
                        {
                            "gone" => ViewStates.Gone,
                            "invisible" => ViewStates.Invisible,
                            _ => ViewStates.Visible,
                        };
                        break;
                    case "orientation":
                        if (view is LinearLayout ll)
                            ll.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "fillViewport":
                        if (view is ScrollView sv)
                            sv.FillViewport = value == "true";
                        break;
                    case "layout_width":
                        lp.Width = Dimension(value);
                        break;
                    case "layout_height":
                        lp.Height = Dimension(value);
                        break;
                    case "layout_weight":
                        lp.WeightValue = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "minHeight":
                        view.SetMinimumHeight(Dimension(value));
                        break;
                    case "padding":
                        padding = Dimension(value);
                        break;
                    case "paddingLeft":
                    case "paddingStart":
                        paddingLeft = Dimension(value);
                        break;
                    case "paddingTop":
                        paddingTop = Dimension(value);
                        break;
                    case "paddingRight":
                    case "paddingEnd":
                        paddingRight = Dimension(value);
                        break;
                    case "paddingBottom":
                        paddingBottom = Dimension(value);
                        break;
                }
            }
            view.LayoutParameters = lp;
            int all = Math.Max(padding, 0);
            // A side's own padding wins over padding here; Android gives padding to all four sides
            // over the per-side values.
            view.SetPadding(paddingLeft >= 0 ? paddingLeft : all, paddingTop >= 0 ? paddingTop : all,
                paddingRight >= 0 ? paddingRight : all, paddingBottom >= 0 ? paddingBottom : all);

            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                    group.AddView(Build(context, child));
            }
            return view;
        }

        /// <summary>match_parent -1, wrap_content -2, else pixels (dp and sp times the density).</summary>
        private static int Dimension(string value)
        {
            value = value.Trim();
            if (value == "match_parent" || value == "fill_parent")
                return ViewGroup.LayoutParams.MatchParent;
            if (value == "wrap_content")
                return ViewGroup.LayoutParams.WrapContent;
            int factor = 1;
            string number = value;
            foreach (string unit in new[] { "dip", "dp", "sp", "px" })
            {
                if (value.EndsWith(unit, StringComparison.Ordinal))
                {
                    number = value.Substring(0, value.Length - unit.Length);
                    factor = unit == "px" ? 1 : Density;
                    break;
                }
            }
            // Units other than dp, dip, sp and px, and @dimen references, give wrap_content here
            // where Android converts them; sp is not scaled by the font size setting.
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double n)
                ? (int)Math.Round(n * factor)
                : ViewGroup.LayoutParams.WrapContent;
        }
    }
}
