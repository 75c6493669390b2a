/*
 * Reads one edge of the state machine from XML: a character set Range with its match type, the
 * target state name, an end-of-input flag and the actions to run. Missing attributes keep their
 * defaults (null strings, a false flag, the enum's default RangeType); an Actions child yields the
 * parsed Action list, and without one Actions stays null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Converter.Service
{
	public class Transition
	{
		private static object __locker = new object();

		public string Range { get; set; }

		public RangeTypeEnum RangeType { get; set; }

		public string To { get; set; }

		public bool IsLastSymbol { get; set; }

		public List<Action> Actions { get; set; }

		public static Transition Parse(XElement e)
		{
			lock (__locker)
			{
				Transition transition = new Transition();

				if (e.Attribute("Range") != null)
					transition.Range = e.Attribute("Range").Value;
				if (e.Attribute("RangeType") != null)
					transition.RangeType = (RangeTypeEnum)Enum.Parse(typeof(RangeTypeEnum), e.Attribute("RangeType").Value);
				if (e.Attribute("To") != null)
					transition.To = e.Attribute("To").Value;
				var isLastSymbolAttr = e.Attribute("IsLastSymbol");
				if (isLastSymbolAttr != null)
					transition.IsLastSymbol = Boolean.Parse(isLastSymbolAttr.Value);

				var actions = e.Element("Actions");
				if (actions != null)
				{
					transition.Actions = new List<Action>();
					foreach (var item in actions.Elements("Action"))
						transition.Actions.Add(Action.Parse(item));
				}

				return transition;
			}
		}

	}
}
