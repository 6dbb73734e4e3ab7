/*
 * Holds tags as a string list. ToString joins the entries with commas and gives "null" for an
 * empty list. The string constructor splits such text back into entries and treats empty text or
 * "null" as no tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace Hydro.MapView
{
	[Serializable]
	public class TagList : List<string>
	{
		[Category("其他参数")]
		[Browsable(false)]
		public override string ToString()
		{
			if (this.Count == 0)
				return "null";

			return string.Join(",", this);
		}
		public TagList()
			:base()
		{

		}
		public TagList(string value)
			:base()
		{
			if (string.IsNullOrEmpty(value)||value=="null")
			{
				this.Clear();
				return;
			}
			var arr = value.Split(',');
			this.AddRange(arr);
		}
	}
}
