// Stand-in for Microsoft.Toolkit.Uwp.Notifications (its .NET Framework build needs a package no registry serves):
// the toast content builder members PushNotificationController calls; GetToastContent().GetXml() writes the toast XML
// (ToastGeneric binding with its texts, groups and attribution, and the buttons with their arguments).
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Toolkit.Uwp.Notifications
{
	public enum AdaptiveTextStyle
	{
		Default,
		Body,
		BodySubtle,
		Caption
	}

	public interface IToastBindingGenericChild
	{
		void WriteTo(XmlElement parent);
	}

	public interface IAdaptiveSubgroupChild
	{
		void WriteTo(XmlElement parent);
	}

	// A text, or the name of a data value bound to it ("{name}").
	public class BindableString
	{
		readonly string text;

		public BindableString(string bindingName)
		{
			text = "{" + bindingName + "}";
		}

		BindableString(string text, bool literal)
		{
			this.text = text;
		}

		public static implicit operator BindableString(string text)
		{
			return new BindableString(text, true);
		}

		public override string ToString()
		{
			return text;
		}
	}

	static class Xml
	{
		public static XmlElement Append(XmlElement parent, string name)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}
	}

	public class AdaptiveText : IToastBindingGenericChild, IAdaptiveSubgroupChild
	{
		public BindableString Text { get; set; }
		public AdaptiveTextStyle? HintStyle { get; set; }

		public void WriteTo(XmlElement parent)
		{
			XmlElement text = Xml.Append(parent, "text");
			text.InnerText = Text?.ToString() ?? "";
			if (HintStyle.HasValue)
				text.SetAttribute("hint-style", HintStyle.Value.ToString().ToLowerInvariant());
		}
	}

	public class AdaptiveSubgroup
	{
		public IList<IAdaptiveSubgroupChild> Children { get; } = new List<IAdaptiveSubgroupChild>();
	}

	public class AdaptiveGroup : IToastBindingGenericChild
	{
		public IList<AdaptiveSubgroup> Children { get; } = new List<AdaptiveSubgroup>();

		public void WriteTo(XmlElement parent)
		{
			XmlElement group = Xml.Append(parent, "group");
			foreach (var subgroup in Children)
			{
				XmlElement element = Xml.Append(group, "subgroup");
				foreach (var child in subgroup.Children)
					child.WriteTo(element);
			}
		}
	}

	public class ToastButton
	{
		public ToastButton(string content, string arguments)
		{
			Content = content;
			Arguments = arguments;
		}

		public string Content { get; }
		public string Arguments { get; }
	}

	public class ToastContent
	{
		internal readonly List<IToastBindingGenericChild> Children = new List<IToastBindingGenericChild>();
		internal readonly List<ToastButton> Buttons = new List<ToastButton>();
		internal string Attribution;

		/// <summary>
		/// Returns a System.Xml.XmlDocument, whereas the toolkit's ToastContent.GetXml returns a
		/// Windows.Data.Xml.Dom.XmlDocument.
		/// </summary>
		public XmlDocument GetXml()
		{
			var doc = new XmlDocument();
			XmlElement toast = (XmlElement)doc.AppendChild(doc.CreateElement("toast"));
			XmlElement binding = Xml.Append(Xml.Append(toast, "visual"), "binding");
			binding.SetAttribute("template", "ToastGeneric");
			foreach (var child in Children)
				child.WriteTo(binding);
			if (Attribution != null)
			{
				XmlElement attribution = Xml.Append(binding, "text");
				attribution.SetAttribute("placement", "attribution");
				attribution.InnerText = Attribution;
			}
			if (Buttons.Count > 0)
			{
				XmlElement actions = Xml.Append(toast, "actions");
				foreach (var button in Buttons)
				{
					XmlElement action = Xml.Append(actions, "action");
					action.SetAttribute("content", button.Content);
					action.SetAttribute("arguments", button.Arguments);
				}
			}
			return doc;
		}
	}

	public class ToastContentBuilder
	{
		readonly ToastContent content = new ToastContent();

		public ToastContentBuilder AddVisualChild(IToastBindingGenericChild child)
		{
			content.Children.Add(child);
			return this;
		}

		/// <summary>
		/// The language argument is ignored in this stub. The toolkit keeps it with the attribution
		/// text and writes it out as a lang attribute.
		/// </summary>
		public ToastContentBuilder AddAttributionText(string text, string language)
		{
			content.Attribution = text;
			return this;
		}

		public ToastContentBuilder AddButton(ToastButton button)
		{
			content.Buttons.Add(button);
			return this;
		}

		public ToastContent GetToastContent()
		{
			return content;
		}
	}
}
