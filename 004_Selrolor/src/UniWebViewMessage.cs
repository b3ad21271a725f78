using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#region Structs

/// <summary>
/// A basic url scheme and path parser for the web view message.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniWebViewMessage
{
	
	/// <summary>
	/// Initializes a new instance of the <see cref="UniWebViewMessage"/> struct.
	/// </summary>
	/// <param name="rawMessage">Raw message the struct will be parsed from.</param>
	public UniWebViewMessage(string rawMessage) : this()
	{
		this.rawMessage = rawMessage;
		var spliters = new string[]{ "://" };

		var connectorPosition = rawMessage.Split(spliters, StringSplitOptions.None);
		if (connectorPosition.Length >= 2)
		{
			this.scheme = connectorPosition[0];
			
			var actualMessage = string.Empty;
			for (var i = 1; i < connectorPosition.Length; i++)
			{
				actualMessage += (i > 1 ? "://" : string.Empty) + connectorPosition[i];
			}
			
			// Only the text between the first and second '?' is read as the query; anything after
			// a second '?' is dropped.
			var pathAndQueryString = actualMessage.Split ('?');
			// Trailing slashes are removed, so "host/path//" becomes "host/path".
			path = pathAndQueryString[0].TrimEnd ('/');
			args = new Dictionary<string, string> ();
			if (pathAndQueryString.Length > 1)
			{
				var seperator = pathAndQueryString[1].Split ('&');
				foreach (var item in seperator) 
				{
					// Splits at the first '=' only, so values may contain '='. Items without '='
					// are skipped, a repeated key keeps its last value, and only values are
					// unescaped.
					var pair = item.Split (new char[]{ '=' }, 2);
					if (pair.Length > 1)
					{
						args[pair[0]] = WWW.UnEscapeURL(pair[1]);
					}
				}
			}
		}
		else
		{
			// Without "://", scheme, path and args all stay null.
			Debug.LogError ("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}
	
	/// <summary>
	/// Gets the raw message.
	/// </summary>
	/// <value>The raw message.</value>
	public string rawMessage { get; private set; }
	
	/// <summary>
	/// Gets the scheme.
	/// </summary>
	/// <value>The scheme.</value>
	public string scheme { get; private set; }
	
	/// <summary>
	/// Gets the path.
	/// </summary>
	/// <value>The path.</value>
	public string path { get; private set; }
	
	/// <summary>
	/// Gets the arguments.
	/// </summary>
	/// <value>The arguments.</value>
	public Dictionary<string, string> args { get;  private set; }
}
#endregion
