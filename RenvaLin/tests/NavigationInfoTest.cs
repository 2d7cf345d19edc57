using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VisualStudio;
using Xunit;

namespace RenvaLin.Tests
{
    public class NavigationInfoTest
    {
        /// <summary>
        /// The object browser's member list, as the texts it shows.
        /// </summary>
        private class MemberList : Automation
        {
            private readonly string[] myTexts;

            public MemberList(string[] texts) : base(typeof(IVsObjectList2))
            {
                myTexts = texts;
            }

            public int GetItemCount(out uint count)
            {
                count = (uint) myTexts.Length;
                return VSConstants.S_OK;
            }

            public int GetText(uint index, VSTREETEXTOPTIONS options, out string text)
            {
                text = myTexts[index];
                return VSConstants.S_OK;
            }
        }

        [Theory]
        // A single member of the name is taken without reading its parameters.
        [InlineData(new[] { "put(int)" }, new[] { "System.String" }, 0u)]
        // Members that only start with the name are passed over: the first of the name is the
        // fallback, and with none the count comes back.
        [InlineData(new[] { "putAll(string)", "put(int)" }, new[] { "System.String" }, 1u)]
        [InlineData(new[] { "putAll(int)" }, new[] { "System.Int32" }, 1u)]
        // Aliases, ref, generic arguments and array ranks read as the wire's names; a property is passed over.
        [InlineData(new[] { "Count", "put(int)", "put(ref string, List<int>, int[,])" }, new[] { "System.String", "List<System.Int32>", "System.Int32[,]" }, 2u)]
        // Else the same-arity overload with the longest matching start.
        [InlineData(new[] { "put(string, string)", "put(int, int, int)", "put(string, int, string)", "put(string, string, int)" },
                    new[] { "System.String", "System.String", "System.String" }, 3u)]
        public void methodIndexFollowsTheParameterTypes(string[] texts, string[] parameterTypes, uint index)
        {
            IVsObjectList2 list = (IVsObjectList2) new MemberList(texts).Com;
            Assert.Equal(index, new NavigationInfo(0, list, list, "put").getMethodIndex(parameterTypes));
        }
    }
}
