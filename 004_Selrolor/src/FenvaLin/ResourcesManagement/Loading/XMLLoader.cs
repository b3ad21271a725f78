/*
 * Declares an empty class whose only constructor does nothing.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace FenvaLin.ResourcesManagement.Loading
{
	public class XMLLoader
	{
		public XMLLoader ()
		{
		
		}
	}
}
