/*
 * These xUnit tests exercise the VBScript environment's factory, its XML config builders and its
 * runtime. Run wires one script run together: it builds runtime and on-premises settings from the
 * factory's builders, initializes the runtime, applies those settings, subscribes to echo and
 * event output, runs the script over the fixed Orders document, and deserializes the returned
 * string. The _echoes and _events lists are the state shared between Run's handlers and the
 * assertions. OrdersTable supplies the single table deployment that the extraction test passes
 * through Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CloudStairsFramework.Domain.Runtime;
using VBScriptEnvironment.Deployments;
using Xunit;

namespace VBScriptEnvironment.Tests
{
    public class VBScriptEnvironmentTests
    {
        /// <summary>
        /// Three orders, and the third has no total element; the extraction test relies on that
        /// gap.
        /// </summary>
        const string Orders = "<orders><order><id>1</id><total>10</total></order>" +
            "<order><id>2</id><total>15</total></order><order><id>3</id></order></orders>";

        readonly VBScriptFactory _factory = new VBScriptFactory();

        /// <summary>
        /// Filled by Run's debug-output handler; xUnit builds a new class instance for each test,
        /// so every test starts with an empty list.
        /// </summary>
        readonly List<string> _echoes = new List<string>();

        /// <summary>
        /// Filled by Run's event handler in the order the script raises events.
        /// </summary>
        readonly List<BusinessEvent> _events = new List<BusinessEvent>();

        /// <summary>
        /// Runs a script as the host does: settings and deployment configs made by the factory's
        /// builders, the result read back with NetDataContractSerializer.
        /// </summary>
        object Run(string script, IDictionary<string, object> variables = null,
            IDictionary<string, object> settings = null, IDictionary<string, IEnumerable<string>> deployments = null)
        {
            // These casts assume the factory's concrete builder types, which
            // FactoryHandsOutBuildersAndAFreshRuntime checks.
            var runtimeConfig = (VBScriptRuntimeConfigBuilder)_factory.RuntimeConfigBuilder();
            runtimeConfig.VbScript = script;
            var onPremisesConfig = (VBScriptOnPremisesConfigBuilder)_factory.OnPremisesConfigBuilder();
            // A null settings argument becomes an empty dictionary, so no on-premises values are
            // added.
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                onPremisesConfig.Data[setting.Key] = setting.Value;
            }

            var runtime = _factory.Runtime();
            runtime.Initialize();
            // Handlers are attached after settings and before Run, so they catch every echo and
            // event from the script body.
            runtime.SetSettings(runtimeConfig.ToXml(), onPremisesConfig.ToXml());
            ((IDebugOutputProducer)runtime).OnDebugOutputProduced += _echoes.Add;
            ((IEventProducer)runtime).OnEventProduced += _events.Add;
            // The runtime returns a string that the next lines read as NetDataContractSerializer
            // XML, so values come back with their types, such as a boxed int rather than text.
            var result = runtime.Run(Orders, deployments, variables);

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(result)))
            {
                return new NetDataContractSerializer().ReadObject(stream);
            }
        }

        /// <summary>
        /// Single throws unless the factory offers exactly one document deployment builder. Column
        /// order sets the row indexes: id is 0 and total is 1.
        /// </summary>
        TableCollectionItemConfigBuilder OrdersTable()
        {
            var table = (TableCollectionItemConfigBuilder)_factory.DocumentDeploymentItemConfigBuilders().Single();
            table.TableName = "Orders";
            table.RowXPath = "/orders/order";
            table.ColumnXPaths.AddRange(new[] { "id", "total" });
            return table;
        }

        [Fact]
        public void FactoryHandsOutBuildersAndAFreshRuntime()
        {
            Assert.IsType<VBScriptRuntimeConfigBuilder>(_factory.RuntimeConfigBuilder());
            Assert.IsType<VBScriptOnPremisesConfigBuilder>(_factory.OnPremisesConfigBuilder());
            // Each Runtime call must return a new instance.
            Assert.NotSame(_factory.Runtime(), _factory.Runtime());
            Assert.Equal("TableCollection", _factory.DocumentDeploymentItemConfigBuilders().Single().Name);
        }

        [Fact]
        public void RuntimeSettingsRoundTripKeepingLineBreaks()
        {
            var written = (VBScriptRuntimeConfigBuilder)_factory.RuntimeConfigBuilder();
            // Mixes \r\n and \n to show that both line-break forms survive the XML round trip
            // unchanged.
            written.VbScript = "Dim a\r\na = 1\nLogic = a";
            var read = (VBScriptRuntimeConfigBuilder)_factory.RuntimeConfigBuilder();
            read.FromXml(written.ToXml());
            Assert.Equal(written.VbScript, read.VbScript);
        }

        [Fact]
        public void OnPremisesSettingsRoundTripWithTheirTypes()
        {
            var written = (VBScriptOnPremisesConfigBuilder)_factory.OnPremisesConfigBuilder();
            written.Data["Limit"] = 42;
            written.Data["Enabled"] = true;
            written.Data["Region"] = "North";
            written.Data["Missing"] = null;
            var read = (VBScriptOnPremisesConfigBuilder)_factory.OnPremisesConfigBuilder();
            read.FromXml(written.ToXml());
            Assert.Equal(42, read.Data["Limit"]);
            Assert.Equal(true, read.Data["Enabled"]);
            Assert.Equal("North", read.Data["Region"]);
            // A null value comes back as an empty string, not as null.
            Assert.Equal("", read.Data["Missing"]);
        }

        [Fact]
        public void OnPremisesSettingsRefuseANonPrimitiveValue()
        {
            var config = (VBScriptOnPremisesConfigBuilder)_factory.OnPremisesConfigBuilder();
            // ToXml refuses the DateTime, not the assignment, so the check happens when the
            // settings are serialized.
            config.Data["When"] = new DateTime(2026, 1, 1);
            Assert.Throws<ApplicationException>(() => config.ToXml());
        }

        [Fact]
        public void TableConfigRoundTrips()
        {
            var read = new TableCollectionItemConfigBuilder();
            read.FromXml(OrdersTable().ToXml());
            Assert.Equal("Orders", read.TableName);
            Assert.Equal("/orders/order", read.RowXPath);
            Assert.Equal(new[] { "id", "total" }, read.ColumnXPaths);
        }

        [Fact]
        public void RunReturnsTheResultOfTheBodyThatCallsTheScriptsFunctions()
        {
            // The body calls IgnoreSub and Twice where they are not yet defined. Twice(20) + 2 =
            // 42, which is greater than 40, so the If branch sets Logic to 42.
            var result = Run(
                "Call IgnoreSub\n" +
                "Public Function Twice(x)\n  Twice = x * 2\nEnd Function\n" +
                "Private Sub IgnoreSub()\nEnd Sub\n" +
                "Dim n\nn = Twice(20) + 2\nIf n > 40 Then\n  Logic = n\nElse\n  Logic = 0\nEnd If");
            Assert.Equal(42, result);
        }

        [Fact]
        public void RunReturnsNullWhenTheBodyFails()
        {
            // A script runtime error yields a null result rather than an exception.
            Assert.Null(Run("Logic = 1 / 0"));
        }

        [Fact]
        public void EchoReachesTheDebugOutput()
        {
            // Echo joins its arguments with no separator: "a", 1 gives "a1", and "b" & 2 gives
            // "b2".
            Run("WScript.Echo \"a\", 1\nCall WScript.Echo(\"b\" & 2)");
            Assert.Equal(new[] { "a1", "b2" }, _echoes);
        }

        [Fact]
        public void RaisedEventsReachTheHostAsStrings()
        {
            // The event data arrives as strings: 7 becomes "7" and the unassigned variable becomes
            // "".
            Run("Dim unset\nEvents.Raise \"Shipped\", 7, unset");
            var raised = Assert.Single(_events);
            Assert.Equal("Shipped", raised.Name);
            Assert.Equal(new[] { "7", "" }, raised.Data);
        }

        [Fact]
        public void TablesAreExtractedFromTheInputDocument()
        {
            var table = OrdersTable();
            var result = Run(
                "Dim row, sum\nsum = 0\nFor Each row In Orders\n  sum = sum + row(1)\nNext\n" +
                "Logic = Orders.Count & \":\" & Orders(1)(0) & \":\" & sum",
                deployments: new Dictionary<string, IEnumerable<string>> { [table.Name] = new[] { table.ToXml() } });
            // Count is 3, and Orders(1)(0) is the id of the second order, which is 2. The sum is
            // 10 + 15, and the third order's missing total adds nothing, giving 25.
            Assert.Equal("3:2:25", result);
        }

        [Fact]
        public void AnUnsupportedDeploymentTypeIsRefused()
        {
            // Deployment keys must match a builder Name such as "TableCollection".
            var deployments = new Dictionary<string, IEnumerable<string>> { ["Unknown"] = new[] { "<x/>" } };
            var error = Assert.Throws<ApplicationException>(() => Run("Logic = 1", deployments: deployments));
            Assert.Contains("Unsupported deployment type", error.Message);
        }

        [Fact]
        public void InputVariablesAndOnPremisesSettingsReachTheScript()
        {
            // Variables and on-premises settings both become script names: Limit 41 + 1 gives 42.
            var result = Run("Logic = Customer & \"/\" & Region & \"/\" & (Limit + 1)",
                new Dictionary<string, object> { ["Customer"] = "Ada" },
                new Dictionary<string, object> { ["Region"] = "North", ["Limit"] = 41 });
            Assert.Equal("Ada/North/42", result);
        }
    }
}
