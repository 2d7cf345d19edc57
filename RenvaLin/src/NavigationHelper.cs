/*
 * Locates a class, and optionally one of its members, in a Visual Studio object-browser library
 * and wraps the match in a NavigationInfo for jumping to source. getNavigationInfo normalizes the
 * requested class name and prefix-searches the library's class list by its simple name. It keeps
 * the first candidate whose normalized full name equals the normalized request, then
 * prefix-searches the member list under that candidate's full name. Each failed lookup step
 * returns null rather than throwing.
 */
using System;
using System.Reflection;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;

namespace RenvaLin
{
	class NavigationHelper
	{
		private ServiceProvider myServiceProvider;
		private IVsObjectManager2 myObjectManager;

		public NavigationHelper(DTE dte)
		{
			myServiceProvider = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider) dte);
			myObjectManager = (IVsObjectManager2) myServiceProvider.GetService(typeof(SVsObjectManager));
		}


		private static IVsObjectList2 getObjectList(IVsLibrary2 library, _LIB_LISTTYPE listType, string searchName)
		{
			// A single SO_PRESTRING criterion makes this a prefix search, so the list can also
			// hold entries whose names only start with searchName.
			VSOBSEARCHCRITERIA2[] criteria = {
				new VSOBSEARCHCRITERIA2{
					eSrchType = VSOBSEARCHTYPE.SO_PRESTRING,
					grfOptions = 0,
					szName = searchName
				}
			};

			IVsObjectList2 list;
			int errorCode = library.GetList2((uint)listType, (uint)_LIB_LISTFLAGS.LLF_USESEARCHFILTER, criteria, out list);
			// Any failure code becomes null, which callers treat as no match.
			if (errorCode != VSConstants.S_OK) {
				return null;
			}
			
			return list;
		}
		
		/// <summary>
		/// Erases generic arguments but keeps their count, drops spaces and turns '/' into '.'; for
		/// example "Ns.Outer/Inner&lt;int, List&lt;string&gt;&gt;" becomes
		/// "Ns.Outer.Inner&lt;,&gt;".
		/// </summary>
		private string getNormalizedName(string inputName) {

			StringBuilder result = new StringBuilder();
			
			int generic = 0;
			bool array = false;

			for (int i = 0; i < inputName.Length; i++) {
				if (inputName[i] == '>') {
					generic--;
				} else if (inputName[i] == '<') {
					if (generic == 0) {
						result.Append('<');
					}
					generic++;
				} else if (inputName[i] == '[') {
					array = true;
				} else if (inputName[i] == ']') {
					array = false;
				}
				
				
				if (generic == 0) {
					if (inputName[i] != ' ') {
						result.Append(inputName[i] == '/' ? '.' : inputName[i]);
					}
				} else if (inputName[i] == ',' && generic == 1 && !array) {
					result.Append(',');
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Takes the text after the last dot and cuts it at the first '&lt;', so
		/// "Ns.Outer.Inner&lt;,&gt;" gives "Inner".
		/// </summary>
		private string getSearchableName(string inputName) {
			int index = inputName.LastIndexOf('.');

			string simpleName = index == -1 ? inputName : inputName.Substring(index + 1);
			
			int genericIndex = simpleName.IndexOf('<');
			return genericIndex == -1 ? simpleName : simpleName.Substring(0, genericIndex);
		}

		public NavigationInfo getNavigationInfo(string className, string memberName)
		{
			// A failure code from FindLibrary makes the whole lookup return null.
			Guid libraryGuid = new Guid("{58f1bad0-2288-45b9-ac3a-d56398f7781d}");
			int errorCode = myObjectManager.FindLibrary(ref libraryGuid, out IVsLibrary2 library);
			
			if (errorCode != VSConstants.S_OK) {
				return null;
			}
			
			string normalizedName = getNormalizedName(className);
			string searchName = getSearchableName(normalizedName);
			
			IVsObjectList2 objectList = getObjectList(library, _LIB_LISTTYPE.LLT_CLASSES, searchName);
			
			if (objectList == null) {
				return null;
			}
			
			uint count = 0;
			errorCode = objectList.GetItemCount(out count);
			
			if (errorCode != VSConstants.S_OK || count == 0) {
				return null;
			}
			string resultName = null;
			uint resultIndex = 0;
			// The prefix search can return other classes with a matching simple name, so the first
			// candidate whose normalized full name equals the request wins.
			for (uint i = 0 ; i < count; i++) {
				objectList.GetProperty(i, (int)_VSOBJLISTELEMPROPID.VSOBJLISTELEMPROPID_FULLNAME, out object value);
				
				string candidateName = (string) value;
				
				string candidateNormalizedName = getNormalizedName(candidateName);
				if (candidateNormalizedName.Equals(normalizedName)) {
					resultName = candidateName;
					resultIndex = i;
					break; 
				}
			}
			if (resultName == null) {
				return null;
			}
			
			if (string.IsNullOrEmpty(memberName)) {
				return new NavigationInfo(resultIndex, objectList, null, null);
			}
			// A constructor is searched under the class's simple name, so ".ctor" on "Ns.Foo<,>"
			// searches for "Foo".
			string memberSearchName = ".ctor".Equals(memberName) 
					? searchName
					: getSearchableName(memberName);
			// Uses the candidate's own full name as the library reports it, not the normalized
			// form, so the member prefix matches the library's spelling.
			string resultMemberName = resultName + "." + memberSearchName;
			
			// The result may be null. NavigationInfo then fails member navigation and returns
			// false. It keeps only the entries named memberSearchName.
			IVsObjectList2 memberList = getObjectList(library, _LIB_LISTTYPE.LLT_MEMBERS, resultMemberName);
			return new NavigationInfo(resultIndex, objectList, memberList, memberSearchName);

		}
		
	}

}
