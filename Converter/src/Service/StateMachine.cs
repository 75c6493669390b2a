/*
 * Runs a character-driven state machine built from XML over an input string, turning it into a
 * list of output items. Each character picks a transition in the current state, and that
 * transition's actions are looked up by name in a fixed table of four handlers that append the
 * character to a shared buffer, clear the buffer, or flush it as a Lexem or SomeData item. After
 * the last character, the reached state's end-of-input transition runs its actions too, so a
 * pending buffer can still be flushed.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;

namespace Converter.Service
{
	public class StateMachine
	{
		private static object __locker = new object();

		/// <summary>
		/// Action names from XML must be one of these keys; any other name throws
		/// KeyNotFoundException during Start.
		/// </summary>
		private Dictionary<string, Action<object>> _methods;
		private StringBuilder _store;
		private List<OutItem> _outDataList;

		private string _inText;

		private void storeOut(object o)
		{
			string storeStr = _store.ToString();
			_outDataList.Add(new SomeData(storeStr));
			clearStore(null);
		}

		private void storeOutL(object o)
		{
			string storeStr = _store.ToString();
			_outDataList.Add(new Lexem(storeStr));
			clearStore(null);
		}

		private void inStore(object o)
		{
			char c = (char)o;
			_store.Append(c);
		}

		private void clearStore(object o)
		{
			_store.Remove(0, _store.Length);
		}

		public IEnumerable<OutItem> OutDataList
		{
			get { return _outDataList; }
		}

		public List<State> States { get; set; }
		public List<Action> Actions { get; set; }

		private StateMachine()
		{
			_store = new StringBuilder();
			_outDataList = new List<OutItem>();

			_methods = new Dictionary<string, Action<object>>() 
			{
				{ "StoreOut", storeOut},
				{ "StoreOutL", storeOutL},
				{ "InStore", inStore},
				{ "ClearStore", clearStore},
			};
		}

		public void Start(string inText)
		{
			// Earlier output is dropped on each run; an empty input runs no actions and leaves the
			// list empty.
			_outDataList.Clear();

			_inText = inText;
			State current = States.SingleOrDefault(a => a.IsInitial);
			if (current == null)
				throw new InvalidOperationException("No initial state");

			for (int i = 0; i < inText.Length; i++)
			{
				char symbol = inText[i];
				Transition transition = current.FindTransition(symbol);
				if (transition == null)
					throw new InvalidOperationException(string.Format("In State with name=\"{0}\" and input symbol='{1}' transition not found", current.Name, symbol));

				foreach (Action action in transition.Actions)
				{
					Action<object> method = _methods[action.Name];
					method(symbol);
				}

				// The target state is looked up by name: a missing target throws, and duplicate
				// names make SingleOrDefault throw.
				current = States.SingleOrDefault(a => a.Name == transition.To);
				if (current == null)
					throw new InvalidOperationException("No initial state");

				// For input "ab", once 'b' has moved the machine to its target state, that state's
				// IsLastSymbol transition runs with 'b' as the argument.
				if (i == inText.Length - 1)
				{
					Transition transitionLast = current.FindTransitionLast();
					foreach (Action action in transitionLast.Actions)
					{
						Action<object> method = _methods[action.Name];
						method(symbol);
					}
				}
			}
		}

		public static StateMachine Parse(XElement e)
		{
			lock (__locker)
			{
				StateMachine machine = new StateMachine();

				if (e.Element("States") != null)
				{
					machine.States = new List<State>();
					foreach (var item in e.Element("States").Elements("State"))
						machine.States.Add(State.Parse(item));
				}

				if (e.Element("Actions") != null)
				{
					machine.Actions = new List<Action>();
					foreach (var item in e.Element("Actions").Elements("Action"))
						machine.Actions.Add(Action.Parse(item));
				}

				return machine;
			}
		}
	}
}
