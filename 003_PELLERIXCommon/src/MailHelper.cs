/*
 * Finds the image, stylesheet and link references in an HTML mail body and rewrites them in the
 * stored content. The extract passes split the content on opening tags (or on ".src" and "openPic"
 * script text), parse each tag's attributes, and record each distinct quoted reference with its
 * absolute URI in the Media or Hrefs list. For media, fetchHTMLMedia turns entries into inline
 * attachments and gives each a content ID, or loads their content. The subst methods then replace
 * each recorded quoted string in _content. Because _content is rewritten in place, extraction must
 * run before substitution, and CIDs must be set before cid substitution.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELLERIX.Common
{
	public class MailHelper
	{
		private string _content;
		public List<MailAttachment> Attachments
		{
			get { return attachments; }

		}
		private List<MailAttachment> attachments = new List<MailAttachment>();


		/// <summary>
		/// Pipe-delimited records of the quoted strings already taken, such as
		/// "|"a.gif"||"b.png"|". They make each distinct quoted reference be recorded only once.
		/// </summary>
		private string image_fullpath_list = "";
		private string href_fullpath_list = "";

		private List<ImageData> Media = new List<ImageData>();
		private List<HREFData> Hrefs = new List<HREFData>();

		public MailHelper(string content)
		{
			_content = content;
		}

		/// <summary>
		/// Builds an alternation of the tags, each followed by whitespace; {"img", "td"} gives
		/// "(?i)&lt;img\s|&lt;td\s". The counter keeps a "|" off the last entry.
		/// </summary>
		string tag_regex(string[] tags)
		{
			var ret = "(?i)";
			var count = tags.Length;

			foreach (var tag in tags)
			{
				count--;
				ret = ret + "<" + tag + "\\s" + (count != 0 ? "|" : "");
			}

			return ret;
		}


		/// <summary>
		/// Parses the attribute text of one tag into lowercase names mapped to their values. For `
		/// src="a.gif" alt=x`, the quoted branch splits at the matching quote to give src=a.gif,
		/// and the regex branch gives alt=x. A bare attribute maps to "". A repeated name keeps its
		/// last value.
		/// </summary>
		public Dictionary<string, string> get_tag_attributes(string tag)
		{
			Dictionary<string, string> attrs = new Dictionary<string, string>();

			// Drops a leading "<name" if present; the callers pass text that already lacks it.
			tag = Regex.Replace(tag.Trim(), "^<[^ ]*", "").TrimStart();

			// Caps the loop at 101 passes, so text that stops shrinking cannot loop forever.
			var protection = 100;

			while (tag != "")
			{
				var attr_value = "";
				// The name runs up to the first whitespace, '=' or '>'.
				var attr_name = Regex.Split(tag, "[\\s=>]")[0];
				tag = tag.Substring(attr_name.Length).TrimStart();

				if (tag.StartsWith("="))
				{
					tag = tag.Substring(1).TrimStart();

					if (tag.StartsWith("\"") || tag.StartsWith("'"))
					{
						var split = tag.Substring(1).Split(new[] { tag[0] }, 2);
						tag = split[1].TrimStart();
						attr_value = split[0];
					}
					else
					{
						var matches = Regex.Match(tag, "^([^\\s>]*)(.*)", RegexOptions.Singleline).Groups;
						attr_value = matches[1].Value.TrimStart();
						tag = matches[2].Value.TrimStart();

						if (tag.StartsWith(">"))
						{
							// A '>' after an unquoted value closes the tag, so nothing more is
							// parsed.
							tag = "";
						}
					}

				}
				attrs[attr_name.ToLower()] = attr_value;

				protection--;
				if (protection < 0)
				{
					break;
				}
			}

			return attrs;
		}

		private void extractMediaLinks()
		{
			var content = _content;

			var search = tag_regex(new string[] { "img", "table", "td", "tr", "body", "iframe", "script", "input", "embed" });

			// Regex.Split drops each matched "<tag" plus its whitespace character. parts[0] is the
			// text before the first tag, and each later part begins with that tag's attributes.
			var parts = Regex.Split(content, search);

			var pos = parts[0].Length;
			var count = parts.Length;
			MatchCollection matches = null;

			for (int i = 1; i < count; i++)
			{
				// The tag name is read from the original content: it runs from just after '<' up
				// to the first whitespace character.
				string tag = content.Substring(pos + 1, Regex.Match(content.Substring(pos + 1), "\\s").Index).ToLower();

				// The 2 covers the '<' and the one whitespace character that the split consumed.
				// For "x<img src=a>": pos 1, tag "img", part "src=a>", so pos becomes 1+3+6+2=12,
				// the start of the next "<".
				pos += tag.Length + parts[i].Length + 2;

				// Only the text before the first '>' is parsed as attributes.
				matches = Regex.Matches(parts[i], "[^>]*");

				var attrs = get_tag_attributes(matches[0].Value);

				var Imgsrc = new ImageData();
				Imgsrc.Ref = attrs.ContainsKey("src") ? attrs["src"] : attrs.ContainsKey("background") ? attrs["background"] : "";
				if (Imgsrc.Ref != "")
				{
					// Only a double quote directly before the first occurrence of Ref counts as a
					// quote. For any other character, the bare Ref is what gets replaced.
					Imgsrc.Quotes = parts[i].Substring(parts[i].IndexOf(Imgsrc.Ref) - 1, 1) == "\"" ? "\"" : "";
					Imgsrc.SubSt_str = Imgsrc.Quotes + Imgsrc.Ref + Imgsrc.Quotes;
					if (Imgsrc.Ref != "" && image_fullpath_list.IndexOf("|" + Imgsrc.SubSt_str + "|") == -1)
					{
						image_fullpath_list += "|" + Imgsrc.SubSt_str + "|";
						Imgsrc.AbsRef = absRef(Imgsrc.Ref);
						Imgsrc.Tag = tag;
						// Records whether the tag carries a dmailerping attribute.
						Imgsrc.UseJumpUrl = attrs.ContainsKey("dmailerping");
						Media.Add(Imgsrc);
					}
				}
			}

			search = tag_regex(new string[] { "link" });
			parts = Regex.Split(content, search);
			count = parts.Length;

			for (int i = 1; i < count; i++)
			{

				matches = Regex.Matches(parts[i], "[^>]*");
				var attrs = get_tag_attributes(matches[0].Value);
				var ImgSrc = new ImageData();

				// Only link tags with rel="stylesheet" and an href are taken. Tag and UseJumpUrl
				// stay unset for these entries.
				if (attrs.ContainsKey("rel") && attrs["rel"].ToLower() == "stylesheet" && attrs.ContainsKey("href"))
				{
					ImgSrc.Ref = attrs["href"];
					ImgSrc.Quotes = parts[i].Substring(parts[i].IndexOf(ImgSrc.Ref) - 1, 1) == "\"" ? "\"" : "";
					ImgSrc.SubSt_str = ImgSrc.Quotes + ImgSrc.Ref + ImgSrc.Quotes;
					if (ImgSrc.Ref != "" && !image_fullpath_list.Contains("|" + ImgSrc.SubSt_str + "|"))
					{
						image_fullpath_list += "|" + ImgSrc.SubSt_str + "|";
						ImgSrc.AbsRef = absRef(ImgSrc.Ref);
						Media.Add(ImgSrc);
					}
				}
			}

			parts = content.Split(new string[] { ".src" }, StringSplitOptions.None);
			count = parts.Length;

			string search1 = "^[^\"']*";
			for (int i = 1; i < count; i++)
			{
				string part = parts[i];

				part = part.Replace("=", "").Trim();

				matches = Regex.Matches(part.Substring(1), search1);
				var ImgSrc = new ImageData();

				ImgSrc.Ref = matches[0].Value;
				ImgSrc.Quotes = part.Substring(0, 1);
				ImgSrc.SubSt_str = ImgSrc.Quotes + ImgSrc.Ref + ImgSrc.Quotes;

				// new Uri(string) throws on a relative reference, so this pass expects absolute
				// URLs. Only paths ending in gif, jpeg or jpg are kept.
				Uri uri = new Uri(ImgSrc.Ref);
				string extension = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('.') + 1).ToLower();
				if (extension == "gif" || extension == "jpeg" || extension == "jpg")
				{
					if (ImgSrc.Ref != "" && !image_fullpath_list.Contains("|" + ImgSrc.SubSt_str + "|"))
					{
						image_fullpath_list += "|" + ImgSrc.SubSt_str + "|";
						ImgSrc.AbsRef = absRef(ImgSrc.Ref);
						Media.Add(ImgSrc);
					}
				}
			}
		}



		private void extractHyperLinks()
		{
			var content = _content;

			var search = tag_regex(new string[] { "a", "form", "area" });

			var parts = Regex.Split(content, search);

			var pos = parts[0].Length;
			var count = parts.Length;

			MatchCollection matches = null;

			for (int i = 1; i < count; i++)
			{
				string tag = content.Substring(pos + 1, Regex.Match(content.Substring(pos + 1), "\\s").Index).ToLower();

				pos += tag.Length + parts[i].Length + 2;

				matches = Regex.Matches(parts[i], "[^>]*");

				var attrs = get_tag_attributes(matches[0].Value);

				var Href = new HREFData();
				Href.Ref = attrs.ContainsKey("href") ? attrs["href"] : attrs.ContainsKey("action") ? attrs["action"] : "";
				if (Href.Ref != "")
				{
					Href.Quotes = parts[i].Substring(parts[i].IndexOf(Href.Ref) - 1, 1) == "\"" ? "\"" : "";
					Href.SubstStr = Href.Quotes + Href.Ref + Href.Quotes;
					// References that begin with "#" point within the page and are not recorded.
					if (Href.Ref != "" && Href.Ref.Trim().Substring(0, 1) != "#" && !href_fullpath_list.Contains("|" + Href.SubstStr + "|"))
					{
						href_fullpath_list += "|" + Href.SubstStr + "|";
						Href.AbsRef = absRef(Href.Ref);
						Href.Tag = tag;
						Hrefs.Add(Href);
					}
				}
			}

			// Catches openPic('...') click handlers. The reference is the text up to the next
			// single quote.
			parts = content.Split(new string[] { "onClick=\"openPic('" }, StringSplitOptions.None);
			count = parts.Length;
			for (int i = 1; i < count; i++)
			{
				string[] items = parts[i].Split('\'');
				var Href = new HREFData();
				Href.Ref = items[0];
				if (Href.Ref != "")
				{
					Href.Quotes = "'";
					Href.SubstStr = Href.Quotes + Href.Ref + Href.Quotes;
					if (Href.Ref != "" && !href_fullpath_list.Contains("|" + Href.SubstStr + "|"))
					{
						href_fullpath_list += "|" + Href.SubstStr + "|";
						Href.AbsRef = absRef(Href.Ref);
						Hrefs.Add(Href);
					}
				}
			}

		}



		private void fetchHTMLMedia(bool embed = true)
		{
			if (Media.Count == 0)
			{
				return;
			}

			foreach (var data in Media)
			{

				if (embed)
				{
					string CID = data.Ref.Replace(".", "") + "@mailapp.example";
					MailAttachment attachment = new MailAttachment();
					attachment.ContentID = CID;
					attachment.DispositionType = 1;
					attachment.FileName = data.Ref;
					attachment.FilePath = data.AbsRef;
					attachment.MediaType = "";
					attachments.Add(attachment);

					data.CID = CID;
				}
				else
				{
					var ext_url = getExtendedURL(data.AbsRef);
					if (ext_url != null)
					{
						data.Content = ext_url.Content;
						data.CType = ext_url.ContentType;
					}
				}
			}
		}

		public void substMediaNamesInHTML(bool absolute)
		{

			foreach (var data in Media)
			{
				// String.Replace changes every occurrence of the quoted reference anywhere in the
				// content, not just inside the tag where it was found.
				string str = absolute ? data.AbsRef : "cid:" + data.CID;
				_content = _content.Replace(data.SubSt_str, data.Quotes + str + data.Quotes);
			}

			if (!absolute)
			{
				fixRollOvers();
			}

		}


		/**
		 * Solution for gmail image display on rollovers (gmail image filter issue solution)
		 */
		public void fixRollOvers()
		{

			string newSource = "";

			var parts = _content.Split(new string[] { ".src" }, StringSplitOptions.None);

			if (parts.Length > 1)
			{
				var count = parts.Length;
				var match = "";
				for (int i = 0; i < count; i++)
				{
					var item = parts[i];
					// A cid token counts only if it lies within the first 200 characters after
					// ".src".
					var _search = item.Substring(0, Math.Min(200, item.Length));

					var tagmatch = Regex.Matches(_search, "cid:[^ \"\']*");

					if (i > 0 && tagmatch.Count > 0)
					{
						match = tagmatch[0].Value;
						var pos = item.IndexOf(match);
						// Maps the cid back to its media entry, so that the script-assigned source
						// gets the absolute URL while tag sources keep their cid reference.
						var m2 = Media.Find(m => "cid:" + m.CID == match);
						var newRef = m2 != null ? m2.AbsRef : "";
						if (pos > -1 && newRef != "")
						{
							if (newRef.IndexOf("http://") == -1 && newRef.IndexOf("https://") == -1)
							{
								newRef = "http://";
							}
							item = item.Substring(0, pos) + newRef + item.Substring(pos + match.Length);
						}
					}
					// Puts the ".src" separators back between the parts, but not after the last
					// part.
					newSource = newSource + item + (i + 1 != parts.Length ? ".src" : "");
				}

				_content = newSource;
			}
		}

		public void substHREFsInHTML()
		{

			foreach (var data in Hrefs)
			{
				// Each recorded quoted href or action is replaced, with its quotes kept, by its
				// absolute form.
				_content = _content.Replace(data.SubstStr, data.Quotes + data.AbsRef + data.Quotes);
			}


		}


		public string getURL(string url)
		{
			return "";
		}



		public ExtendedURL getExtendedURL(string url)
		{
			ExtendedURL ret = new ExtendedURL();

			ret.Content = getURL(url);

			if (ret.Content == "")
				return null;

			Uri uri = new Uri(url);
			string extension = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('.') + 1).ToLower();

			switch (extension)
			{
				case "gif":
				case "png":
					ret.ContentType = "image/" + extension;
					break;
				case "jpg":
				case "jpeg":
					ret.ContentType = "image/jpeg";
					break;
				case "htm":
				case "html":
					ret.ContentType = "text/html";
					break;
				case "css":
					ret.ContentType = "text/css";
					break;
				default:
					ret.ContentType = "";
					break;
			}

			return ret;
		}


		public string absRef(string url)
		{
			url = url.Trim();
			Uri uri = new Uri(url);

			return uri.AbsoluteUri;
		}

		/// <summary>
		/// One media reference. SubSt_str is the quoted text to replace, CID is set only when it is
		/// embedded, and Content/CType are set only when it is fetched.
		/// </summary>
		public class ImageData
		{
			public string Ref { get; set; }
			public string Quotes { get; set; }
			public string SubSt_str { get; set; }
			public string AbsRef { get; set; }
			public string Tag { get; set; }
			public bool UseJumpUrl { get; set; }
			public string CID { get; set; }
			public string Content { get; set; }
			public string CType { get; set; }
		}



		/// <summary>
		/// One link reference. SubstStr is the exact quoted text that substHREFsInHTML replaces
		/// with AbsRef.
		/// </summary>
		public class HREFData
		{
			public string Ref { get; set; }

			public string Quotes { get; set; }

			public string SubstStr { get; set; }

			public string AbsRef { get; set; }

			public string Tag { get; set; }
		}

		public class ExtendedURL
		{
			public string Content { get; set; }
			public string ContentType { get; set; }
		}
	}
}
