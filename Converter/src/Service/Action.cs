/*
 * Reads an Action XML element into its required Name attribute and the Method children it lists,
 * in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Converter.Service
{
	public class Action
	{
		private static object __locker = new object();

		public string Name { get; set; }

		public List<Method> Methods { get; set; }

		public  static Action Parse(XElement e)
		{
			lock (__locker)
			{
				Action action = new Action();
				action.Name = e.Attribute("Name").Value;

				// With no Method children, Methods stays null rather than empty.
				if (e.Elements("Method").Any())
				{
					action.Methods = new List<Method>();
					foreach (var item in e.Elements("Method"))
						action.Methods.Add(Method.Parse(item));
				}

				return action;
			}
		}
	}
}
