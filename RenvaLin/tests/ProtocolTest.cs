/*
 * Tests of the add-in's socket protocol against one Host shared by every test in the class through
 * IClassFixture. A probe is answered, and navigate requests that name classes, fields and methods
 * as the runtime spells them (.ctor, get_Size, backing fields, closures, local functions,
 * iterators, operators) are resolved to the source element the code model shows. The reply is 1
 * when an element was shown and 0 otherwise. Malformed requests get an error packet whose message
 * names the fault.
 */
using System;
using Xunit;

namespace RenvaLin.Tests
{
    public class ProtocolTest : IClassFixture<Host>
    {
        private readonly Host myHost;

        public ProtocolTest(Host host)
        {
            myHost = host;
        }

        [Fact]
        public void probeIsAnswered()
        {
            // readHeader itself is passed as the response reader, so the header type read back is
            // the result.
            Assert.Equal(Protocol.PACKET_IDE_PROBE_RESP, myHost.exchange(s => Packet.writeHeader(s, Protocol.PACKET_IDE_PROBE_REQ), Packet.readHeader));
        }

        [Fact]
        public void navigateShowsTheOverloadOfTheParameterTypes()
        {
            string shown;
            // With an exact parameter type match, the Sample overload is chosen over the string
            // and int ones.
            Assert.Equal(1, myHost.navigate("Samples.Sample", null, "pick", new[] { "Samples.Sample" }, out shown));
            Assert.Equal("shown: Sample.cs Samples.Sample.pick(Samples.Sample)", shown);
        }

        [Theory]
        // No exact parameter match: the first overload whose primitives match, other types as object.
        [InlineData("Samples.Sample", null, "pick", new[] { "Some.Other" }, "Sample.cs Samples.Sample.pick(System.String)")]
        [InlineData("Samples.Sample", null, ".ctor", new[] { "System.Int32" }, "Sample.cs Samples.Sample.Sample(System.Int32)")]
        [InlineData("Samples.Sample", null, ".cctor", new string[0], "Sample.cs Samples.Sample.Sample()")]
        [InlineData("Samples.Sample", null, "get_Size", new string[0], "Sample.cs Samples.Sample.Size")]
        [InlineData("Samples.Sample", "<Size>k__BackingField", null, new string[0], "Sample.cs Samples.Sample.Size")]
        [InlineData("Samples.Sample", "count", null, new string[0], "Sample.cs Samples.Sample.count")]
        [InlineData("Samples.Sample", null, "op_Addition", new[] { "Samples.Sample", "Samples.Sample" }, "Sample.cs Samples.Sample.operator +(Samples.Sample, Samples.Sample)")]
        [InlineData("Samples.Sample/Inner<T>", null, "put", new[] { "T" }, "Sample.cs Samples.Sample.Inner<T>.put(T)")]
        [InlineData("Samples.Box<T>", null, null, new string[0], "Box.cs Samples.Box<T>")]
        [InlineData("Samples.Sample/<>c__DisplayClass9_0", null, "<run>b__0", new string[0], "Sample.cs Samples.Sample.run()")]
        [InlineData("Samples.Sample", null, "<run>g__local|9_0", new string[0], "Sample.cs Samples.Sample.run()")]
        [InlineData("Samples.Sample/<run>d__9", null, "MoveNext", new string[0], "Sample.cs Samples.Sample.run()")]
        [InlineData("Samples.Missing", null, "run", new string[0], null)]
        public void navigateFindsTheElement(string className, string fieldName, string methodName, string[] parameterTypes, string element)
        {
            string shown;
            // A class that cannot be found answers 0 and prints nothing.
            Assert.Equal(element == null ? 0 : 1, myHost.navigate(className, fieldName, methodName, parameterTypes, out shown));
            Assert.Equal(element == null ? "" : "shown: " + element, shown);
        }

        [Fact]
        public void badRequestsAreAnsweredWithAnErrorPacket()
        {
            Func<Action<System.IO.Stream>, string> error = request =>
                myHost.exchange(request, s => Assert.ThrowsAny<Exception>(() => Packet.readHeader(s)).Message);
            Assert.Contains("parameterCount: -1", error(s => Host.writeNavigate(s, "Samples.Sample", null, "run", -1, new string[0])));
            Assert.Contains("className is null", error(s => Host.writeNavigate(s, null, null, "run", 0, new string[0])));
            Assert.Contains(Protocol.INCOMPATIBLE_AGENT_MESSAGE + "\nUnknown packet type: 12345", error(s => Packet.writeHeader(s, 12345)));
            // A stream that starts with a long of 1 instead of a header is refused on its magic
            // number.
            Assert.Contains("Invalid header magic number:1", error(s => Packet.writeLong(s, 1)));
        }
    }
}
