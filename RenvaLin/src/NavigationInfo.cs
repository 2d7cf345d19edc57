using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace RenvaLin
{
	/// <summary>
	/// Wraps one class entry from an object browser search, plus an optional list of its members.
	/// The navigate methods return false instead of throwing when the list cannot go to source.
	/// </summary>
	public class NavigationInfo
	{
		/// <summary>
		/// Maps C# keyword aliases to framework type names so parsed member signatures compare
		/// equal to incoming names. "Single" is listed as a key too.
		/// </summary>
		private static Dictionary<string, string> ourAliasToSystemName = new Dictionary<string, string>();
		static NavigationInfo() {
			ourAliasToSystemName.Add("string", "System.String");
			ourAliasToSystemName.Add("object", "System.Object");
			ourAliasToSystemName.Add("char", "System.Char");
			ourAliasToSystemName.Add("bool", "System.Boolean");
			ourAliasToSystemName.Add("int", "System.Int32");
			ourAliasToSystemName.Add("uint", "System.UInt32");
			ourAliasToSystemName.Add("short", "System.Int16");
			ourAliasToSystemName.Add("ushort", "System.UInt16");
			ourAliasToSystemName.Add("long", "System.Int64");
			ourAliasToSystemName.Add("ulong", "System.UInt64");
			ourAliasToSystemName.Add("float", "System.Single");
			ourAliasToSystemName.Add("Single", "System.Single");
			ourAliasToSystemName.Add("double", "System.Double");
			ourAliasToSystemName.Add("byte", "System.Byte");
			ourAliasToSystemName.Add("sbyte", "System.SByte");
			ourAliasToSystemName.Add("decimal", "System.Decimal");
		}

		
		
		private IVsObjectList2 myClassList;
		private IVsObjectList2 myMemberList;
		private uint myClassIndex;
		private string myMemberName;
		public NavigationInfo(uint classIndex, IVsObjectList2 classList, IVsObjectList2 memberList, string memberName)
		{
			Asserts.notNull(classList);
			myClassList = classList;
			myClassIndex = classIndex;
			myMemberList = memberList;
			myMemberName = memberName;
		}

		public bool navigateToClassSource()
		{
			int canGoToSource;
			myClassList.CanGoToSource(myClassIndex, VSOBJGOTOSRCTYPE.GS_DEFINITION, out canGoToSource);
			// CanGoToSource reports through an int flag, and zero means no definition location is
			// available.
			if (canGoToSource == 0) {
				return false;
			}
			return myClassList.GoToSource(myClassIndex, VSOBJGOTOSRCTYPE.GS_DEFINITION) == VSConstants.S_OK;
		}

		public bool navigateToMemberSource(uint index)
		{
			// The member list is null when no member name was requested or the member search
			// failed.
			if (myMemberList == null)
			{
				return false;
			}
			uint count = 0;
			myMemberList.GetItemCount(out count);
			if (index >= count)
			{
				return false;
			}

			int canGoToSource;
			myMemberList.CanGoToSource(index, VSOBJGOTOSRCTYPE.GS_DEFINITION, out canGoToSource);
			if (canGoToSource == 0) {
				return false;
			}
			return myMemberList.GoToSource(index, VSOBJGOTOSRCTYPE.GS_DEFINITION) == VSConstants.S_OK;
		}

		/// <summary>
		/// Returns the index of the first entry named as the requested member, or the count when
		/// there is none: the prefix search also lists the members whose names only start with it.
		/// An entry reads "name", "name(parameters)" or "name&lt;T&gt;(parameters)".
		/// </summary>
		public uint getMemberIndex() {
			uint count = 0;
			if (myMemberList != null) {
				myMemberList.GetItemCount(out count);
			}
			for (uint i = 0; i < count; i++) {
				string text;
				myMemberList.GetText(i, 0, out text);
				if (text.Split('(', '<')[0] == myMemberName) {
					return i;
				}
			}
			return count;
		}

		private string unAlias(string inputType) {
			if (ourAliasToSystemName.ContainsKey(inputType)) {
				return ourAliasToSystemName[inputType];
			}
			return inputType;
		}
		
		/// <summary>
		/// Finds method with the same parameter types and
		/// returns it's declaration's index in the members list.
		/// If no such method found, returns the index of the closest match, or getMemberIndex.
		/// </summary>
		public uint getMethodIndex(string[] _parameterTypes) {
			uint count = 0;
			myMemberList.GetItemCount(out count);
			uint firstIndex = getMemberIndex();
			// A single entry of the name is returned without parsing. With no entry of the name
			// the count comes back, which navigateToMemberSource refuses.
			if (count == 1 || firstIndex == count) {
				return firstIndex;
			}
			
			List<string> parameterTypes = new List<string>();
			foreach (string _prm in _parameterTypes) {
				// Normalizes '/' separators to '.' so incoming names match the list text.
				parameterTypes.Add(_prm.Replace('/', '.'));
			}
			
			uint bestIndex = firstIndex;
			int bestScore = 0;
			for (uint i = 0; i < count; i++)
			{
				string text;
				myMemberList.GetText(i, 0, out text);
				// Members of other names are passed over.
				if (text.Split('(', '<')[0] != myMemberName) continue;
				
				int startIndex = text.IndexOf('(');
				// Entries without parentheses are not method signatures and are skipped.
				if (startIndex == -1) continue;
				int endIndex = text.LastIndexOf(')');
				if (endIndex == -1) continue;
				
				// For "Foo(int, ref string)" this yields "int, ref string", which parses to
				// [System.Int32, System.String].
				string parametersString = text.Substring(startIndex + 1, endIndex - (startIndex + 1));
				
				List<string> prms = new List<string>();

				StringBuilder prmBuilder = new StringBuilder();
				StringBuilder buffer = new StringBuilder();
				
				// Generic nesting depth. A comma closes a parameter only at depth 0, so
				// "Dictionary<int, string>" stays one parameter.
				int generic = 0;
				// Inside brackets a comma belongs to an array rank, as in "int[,]", not to the
				// parameter list.
				bool array = false;

				for (int j = 0; j < parametersString.Length; j++) {
					char ch = parametersString[j];
					if (ch == '>') {
						prmBuilder.Append(unAlias(buffer.ToString()));
						buffer.Length = 0;
						generic--;
					} else if (ch == '<') {
						prmBuilder.Append(unAlias(buffer.ToString()));
						buffer.Length = 0;
						generic++;
					} else if (ch == ',') {
						if (array) {
							prmBuilder.Append(',');
							continue;
						}
						prmBuilder.Append(unAlias(buffer.ToString()));
						buffer.Length = 0;
						if (generic == 0) {
							prms.Add(prmBuilder.ToString());
							prmBuilder.Length = 0;
							continue;
						}
					} else if (ch == '[') {
						prmBuilder.Append(unAlias(buffer.ToString()));
						buffer.Length = 0;
						array = true;
					} else if (ch == ']') {
						array = false;
					}
					
					if (char.IsLetterOrDigit(ch) || ch == '.' || ch == '_') {
						buffer.Append(ch);
					} else if (ch == ' ') {
						
						string prev = buffer.ToString();
						// The ref, out and params modifiers are dropped so a by-ref parameter
						// matches on its type alone.
						if ("ref".Equals(prev) || "out".Equals(prev) || "params".Equals(prev)) {
							buffer.Length = 0;
						}
					} else {
						prmBuilder.Append(ch);
					}
				}
				
				// The last parameter has no trailing comma and is flushed here.
				prmBuilder.Append(unAlias(buffer.ToString()));
				prms.Add(prmBuilder.ToString());
				
				// Overloads with a different parameter count are never chosen, not even as the
				// closest match.
				if (parameterTypes.Count != prms.Count) {
					continue;
				}
				{
					bool found = true;
					// The score is the index of the first mismatching parameter. A candidate
					// replaces the best only with a strictly longer matching prefix, so a mismatch
					// at index 2 beats one at index 1. A mismatch at index 0 never scores, and
					// ties keep the earliest.
					for (int j = 0; j < parameterTypes.Count; j++) {
						if (!parameterTypes[j].Equals(prms[j])) {
							found = false;
							if (bestScore >= j) break;
							bestScore = j;
							bestIndex = i;
							break;
						}
					}
				
					if (found) {
						return i;
					}
				}
			}
			
			// Stays the first entry of the name when no same-arity overload matched even a leading
			// parameter.
			return bestIndex;
		}
	}
}
