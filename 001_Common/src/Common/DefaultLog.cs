/*
 * A program-wide log kept in one TextList of up to 1000 lines. WriteTime puts the current time and
 * two spaces before the first string only.
 */
using System;
namespace Common
{
public static class DefaultLog {
	public static TextList List = new TextList(1000);
	public static void Write (params string[] value) {
		foreach(var str in value) List.Add(str);
	}
	public static void WriteTime (params string[] value) {
		bool first = true;
		foreach(var str in value) {
			if(first) {
				List.Add(DateTime.Now.SecString()+"  "+str);
				first = false;
			} else List.Add(str);
		}
	}
}
}
