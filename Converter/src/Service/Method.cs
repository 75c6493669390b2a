/*
 * Reads a Method XML element; only Name is kept, and a missing Name attribute throws
 * NullReferenceException.
 */
using System.Xml.Linq;

namespace Converter.Service
{
	public class Method
	{
		private static object __locker = new object();

		public string Name { get; set; }

		public static Method Parse(XElement e)
		{
			lock (__locker)
			{
				Method method = new Method();
				method.Name = e.Attribute("Name").Value;

				return method;
			}
		}
	}

}
