// Stand-in for Android's resource system and inflaters: the app's Resources/ folder (layout, menu, values, drawable)
// read from the app's output folder, with names and ids from the app's generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Resources = Android.Content.Res.Resources;

namespace Android.Host
{
	sealed class AppResources
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android", AppNs = "http://schemas.android.com/apk/res-auto";
		static readonly string[] WidgetNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

		readonly Assembly app;
		readonly string folder;
		readonly Dictionary<string, Dictionary<string, int>> table;
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal AppResources(Assembly app)
		{
			this.app = app;
			folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
			var resource = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType("Id") != null);
			table = resource.GetNestedTypes().ToDictionary(k => k.Name, k => k.GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null)));
			table["Id"]["content"] = Android.Resource.Id.Content;
			table["Id"]["home"] = Android.Resource.Id.Home;
			IdNames = table["Id"].GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);
			LoadValues();
		}

		internal Dictionary<int, string> IdNames { get; }

		internal int Lookup(string kind, string name) => table.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id)
			? id : throw new Resources.NotFoundException("No resource " + kind + "." + name);

		string NameOf(string kind, int id) => table[kind].FirstOrDefault(p => p.Value == id).Key
			?? throw new Resources.NotFoundException(kind + " resource ID #0x" + id.ToString("x"));

		// Strings, colours, dimensions (in pixels), integers and booleans by id; drawables as the path of their file.
		void LoadValues()
		{
			var kinds = new Dictionary<string, string> { ["string"] = "String", ["color"] = "Color", ["dimen"] = "Dimension", ["integer"] = "Integer", ["bool"] = "Boolean" };
			lock (Resources.Values)
			{
				foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var kind = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
						if (kind == null || !kinds.ContainsKey(kind))
							continue;
						object value = kind == "dimen" ? Dimension(e.Value) : kind == "integer" ? int.Parse(e.Value) : kind == "bool" ? bool.Parse(e.Value) : (object)e.Value;
						Resources.Values[Lookup(kinds[kind], ((string)e.Attribute("name")).Replace('.', '_'))] = value;
					}
				// An id's value is a boolean false, which a string lookup gives as "false", as on a device.
				foreach (var id in table["Id"].Values)
					Resources.Values[id] = "false";
				foreach (var file in Directory.GetFiles(Path.Combine(folder, "drawable")))
					Resources.Values[Lookup("Drawable", Path.GetFileName(file).Split('.')[0])] = file;
			}
		}

		static float Dimension(string text)
		{
			var m = Regex.Match(text.Trim(), @"^(-?[\d.]+)(dp|dip|sp|px)$");
			var value = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			return m.Groups[2].Value == "px" ? value : value * Context.SharedResources.DisplayMetrics.Density;
		}

		// "@+id/x", "@id/x", "@android:id/x" and "@layout/x" style references.
		int Ref(string value)
		{
			var m = Regex.Match(value, @"^@\+?(android:)?(\w+)/(\w+)$");
			if (!m.Success)
				throw new FormatException("Not a resource reference: " + value);
			var kind = m.Groups[2].Value == "id" ? "Id" : char.ToUpperInvariant(m.Groups[2].Value[0]) + m.Groups[2].Value.Substring(1);
			return Lookup(kind, m.Groups[1].Success ? m.Groups[3].Value.ToLowerInvariant() : m.Groups[3].Value);
		}

		string Text(string value) => value != null && value.StartsWith("@string/") ? Context.SharedResources.GetString(Ref(value)) : value;

		internal XElement Load(string kind, int id) =>
			XDocument.Load(Path.Combine(folder, kind.ToLowerInvariant(), NameOf(kind, id) + ".xml")).Root;

		// A new view tree for the layout; with a parent, the root gets layout params of the parent's kind.
		internal View Inflate(Context context, int layoutResId, ViewGroup parent) => Build(context, Load("Layout", layoutResId), parent);

		View Build(Context context, XElement e, ViewGroup parent)
		{
			var type = Resolve(e.Name.LocalName);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			View view;
			try
			{
				view = (View)(ctor != null ? ctor.Invoke(new object[] { context, new AttributeSet() }) : Activator.CreateInstance(type, context));
			}
			catch (TargetInvocationException x)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(x.InnerException).Throw();
				throw;
			}
			foreach (var a in e.Attributes().Where(a => a.Name.Namespace == AndroidNs))
				Apply(view, a.Name.LocalName, a.Value);
			if (parent != null)
				view.LayoutParameters = LayoutParams(parent, e);
			if (view is ViewGroup group)
			{
				var header = (string)e.Attribute(AppNs + "headerLayout");
				if (view is NavigationView && header != null)
					group.AddView(Build(context, Load("Layout", Ref(header)), group));
				foreach (var c in e.Elements())
				{
					var child = Build(context, c, group);
					group.AddView(child, child.LayoutParameters);
				}
			}
			view.PerformFinishInflate();
			return view;
		}

		// A tag is a stand-in widget by simple name, a support widget by its Java name, or an app view by its C# name.
		Type Resolve(string tag)
		{
			lock (types)
			{
				if (types.TryGetValue(tag, out var type))
					return type;
				var framework = typeof(View).Assembly;
				if (tag.Contains('.'))
				{
					var parts = tag.Split('.');
					var csName = string.Join(".", parts.Select((p, i) => i < parts.Length - 1 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : p));
					type = framework.GetType(csName) ?? app.GetType(tag);
				}
				else
					type = WidgetNamespaces.Select(ns => framework.GetType(ns + tag)).FirstOrDefault(t => t != null)
						?? app.GetTypes().FirstOrDefault(t => t.Name == tag && typeof(View).IsAssignableFrom(t));
				if (type == null || !typeof(View).IsAssignableFrom(type))
					throw new InvalidOperationException("Error inflating class " + tag);
				return types[tag] = type;
			}
		}

		void Apply(View view, string name, string value)
		{
			switch (name)
			{
				case "id": view.Id = Ref(value); break;
				case "visibility": view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
				case "enabled": view.Enabled = bool.Parse(value); break;
				case "clickable": view.Clickable = bool.Parse(value); break;
				case "text" when view is TextView t: t.Text = Text(value); break;
				case "hint" when view is TextView t: t.Hint = Text(value); break;
				case "checked" when view is ICheckable c: c.Checked = bool.Parse(value); break;
				case "orientation" when view is LinearLayout l: l.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal; break;
				case "choiceMode" when view is AbsListView l:
					l.ChoiceMode = value == "singleChoice" ? ChoiceMode.Single : value == "multipleChoice" ? ChoiceMode.Multiple : ChoiceMode.None;
					break;
				case "indeterminate" when view is ProgressBar p: p.Indeterminate = bool.Parse(value); break;
				case "inputType" when view is TextView t:
					var flags = new Dictionary<string, int> { ["text"] = 0x1, ["textUri"] = 0x11, ["textEmailAddress"] = 0x21, ["textPassword"] = 0x81, ["textMultiLine"] = 0x20001, ["number"] = 0x2 };
					t.InputType = (Android.Text.InputTypes)value.Split('|').Sum(f => flags.TryGetValue(f, out var v) ? v : 0);
					break;
			}
		}

		ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XElement e)
		{
			var lp = parent.GenerateDefaultLayoutParams();
			Func<string, string> attr = n => (string)e.Attribute(AndroidNs + n);
			Func<string, int?> size = n => attr(n) == null ? (int?)null : attr(n) == "wrap_content" ? ViewGroup.LayoutParams.WrapContent
				: attr(n) == "match_parent" || attr(n) == "fill_parent" ? ViewGroup.LayoutParams.MatchParent : (int)Dimension(attr(n));
			lp.Width = size("layout_width") ?? lp.Width;
			lp.Height = size("layout_height") ?? lp.Height;
			if (lp is LinearLayout.LayoutParams linear)
			{
				if (attr("layout_weight") != null)
					linear.Weight = float.Parse(attr("layout_weight"), CultureInfo.InvariantCulture);
				if (attr("layout_gravity") != null)
					linear.Gravity = attr("layout_gravity").Split('|').Aggregate((GravityFlags)0, (g, f) => g | (GravityFlags)Enum.Parse(typeof(GravityFlags), f.Replace("_", ""), true));
			}
			if (lp is RelativeLayout.LayoutParams relative)
			{
				var rules = new Dictionary<string, LayoutRules> { ["layout_toLeftOf"] = LayoutRules.LeftOf, ["layout_toRightOf"] = LayoutRules.RightOf, ["layout_below"] = LayoutRules.Below,
					["layout_alignTop"] = LayoutRules.AlignTop, ["layout_alignParentLeft"] = LayoutRules.AlignParentLeft, ["layout_alignParentTop"] = LayoutRules.AlignParentTop,
					["layout_centerInParent"] = LayoutRules.CenterInParent };
				foreach (var rule in rules.Where(r => attr(r.Key) != null && attr(r.Key) != "false"))
					relative.AddRule(rule.Value, attr(rule.Key) == "true" ? -1 : Ref(attr(rule.Key)));
			}
			return lp;
		}

		internal void InflateMenu(int menuResId, IMenu menu)
		{
			foreach (var e in Load("Menu", menuResId).Elements("item"))
			{
				Func<string, string> attr = n => (string)e.Attribute(AndroidNs + n);
				var item = ((Menu)menu).Add(0, attr("id") == null ? 0 : Ref(attr("id")), int.Parse(attr("orderInCategory") ?? "0"), Text(attr("title")));
				item.Visible = attr("visible") != "false";
				item.Enabled = attr("enabled") != "false";
				item.Checkable = attr("checkable") == "true";
				item.ShowAsAction = attr("showAsAction") == "always" ? ShowAsAction.Always : 0;
			}
		}

		sealed class AttributeSet : Java.Lang.Object, IAttributeSet { }
	}
}
