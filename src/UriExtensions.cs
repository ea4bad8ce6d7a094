/*
 * Adds or replaces one query parameter on a Uri by parsing its query into a NameValueCollection,
 * editing that collection and writing it back as an escaped query string.
 */
using UnityEngine;

using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Pathfinding.Serialization.JsonFx;

public static class UriExtensions {
	/// <summary>
	/// Setting through the indexer replaces every earlier value for the name. For example, adding
	/// token=abc to the query "a=1" gives "a=1&amp;token=abc". Values are unescaped when parsed and
	/// escaped again when written, so repeated calls do not double-escape them.
	/// </summary>
	public static Uri AddOrUpdateParameter(this Uri url, string paramName, string paramValue) {
		UriBuilder ub = new UriBuilder(url);

		var query = ParseQueryString(ub.Query);

		if(query.AllKeys.Contains(paramName)) {
			query[paramName] = paramValue;
		} else {
			query.Add(paramName, paramValue);
		}

		ub.Query = ToQueryString(query);

		return ub.Uri;
	}

	/// <summary>
	/// Splits on "&amp;" and "=" only and unescapes each value; a pair with more than one "=" is
	/// stored under its first part with an empty value.
	/// </summary>
	public static NameValueCollection ParseQueryString(string s) {
		var nvc = new NameValueCollection();

        // remove anything other than query string from url
        if (s.Contains("?"))
        {
            // UriBuilder.Query starts with "?", which has to be removed so that the first name
            // parses correctly.
            s = s.Substring(s.IndexOf('?') + 1);
        }

		foreach (string vp in Regex.Split(s, "&")) {
			string[] singlePair = Regex.Split(vp, "=");
			if (singlePair.Length == 2) {
				nvc.Add(singlePair[0], WWW.UnEscapeURL(singlePair[1]));
			} else {
				nvc.Add(singlePair[0], string.Empty);
			}
		}

		return nvc;
	}

	public static string ToQueryString(this NameValueCollection nvc) {
		var array = GetUrlList(nvc);

		return string.Join("&", array);
	}

	/// <summary>
	/// Writes one entry per key; a key with several values becomes, for example, "a[]=1&amp;a[]=2".
	/// The empty key that an empty query parses into is skipped.
	/// </summary>
	public static string[] GetUrlList(this NameValueCollection nvc) {
		var array = new string[nvc.AllKeys.Length];
		int i = 0;
		for (int x = 0; x < nvc.AllKeys.Length; x++ ) {
			string key = nvc.AllKeys[x];
			if(key == "") {
				continue;
			}
			string[] values = nvc.GetValues(key);
			if(values == null) {
				array[0] = key;
				return array;
			}
			for(int j = 0; j < values.Length; j++) {
				array[i] = (j > 0 ? array[i] + "&" : "") + string.Format(values.Length > 1 ? "{0}[]={1}" : "{0}={1}", key, WWW.EscapeURL(values[j]), j);
			}
			i++;
		}
		return array;
	}
}
