/*
 * One state of the text state machine: a name, an initial flag and an ordered list of transitions
 * parsed from Transition child elements. The machine asks it for the transition matching each
 * input character and, after the last character, for its end-of-input transition.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Converter.Service
{
	public class State
	{
		private static object __locker = new object();

		public List<Transition> Transitions { get; set; }

		public string Name { get; set; }

		public bool IsInitial { get; set; }

		/// <summary>
		/// Single throws unless exactly one transition has IsLastSymbol set.
		/// </summary>
		public Transition FindTransitionLast()
		{
			return Transitions.Single(a => a.IsLastSymbol);
		}

		/// <summary>
		/// The first matching transition in list order wins: InRange matches characters listed in
		/// Range, the other type matches any character not listed, and a transition with no Range
		/// never matches.
		/// </summary>
		public Transition FindTransition(char c)
		{
			foreach (Transition transition in Transitions)
			{
				if (transition.Range == null)
					continue;

				if (transition.RangeType == RangeTypeEnum.InRange)
				{
					if (transition.Range.Contains(c))
						return transition;
				}
				else
				{
					if (!transition.Range.Contains(c))
						return transition;
				}
			}

			return null;
		}

		public override string ToString()
		{
			return string.Format("Name={0}", Name);
		}

		public static State Parse(XElement e)
		{
			lock (__locker)
			{
				State state = new State();
				state.Name = e.Attribute("Name").Value;
				if (e.Attribute("IsInitial") != null)
					state.IsInitial = Boolean.Parse(e.Attribute("IsInitial").Value);

				if (e.Elements("Transition").Any())
				{
					state.Transitions = new List<Transition>();
					foreach (var item in e.Elements("Transition"))
						state.Transitions.Add(Transition.Parse(item));
				}

				return state;
			}
		}
	}
}
