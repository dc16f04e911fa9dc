/*
 * Command-line host that loads a VBScript file and an input document, turns the remaining options
 * into table deployment configs, input variables and on-premises settings, then runs the script
 * once and prints its result. The runtime is initialized, given both configurations as XML, hooked
 * to echo debug output and business events to the console, and then run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudStairsFramework.Domain.Runtime;
using VBScriptEnvironment;
using VBScriptEnvironment.Deployments;

namespace Host
{
    /// <summary>
    /// Runs one business task through the plug-in as the host framework does.
    /// </summary>
    static class Program
    {
        const string Usage = "usage: Host.exe SCRIPT INPUT [--table NAME ROWXPATH COLUMNXPATH...]... " +
            "[--var NAME=VALUE]... [--setting NAME=VALUE]...";

        static int Main(string[] args)
        {
            // Positional arguments end at the first option, and the loop below starts at index 2,
            // so it relies on them being args[0] and args[1].
            var positional = args.TakeWhile(a => !a.StartsWith("--")).ToList();
            if (positional.Count != 2)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var factory = new VBScriptFactory();
            var runtimeConfig = (VBScriptRuntimeConfigBuilder)factory.RuntimeConfigBuilder();
            runtimeConfig.VbScript = File.ReadAllText(positional[0]);
            var onPremisesConfig = (VBScriptOnPremisesConfigBuilder)factory.OnPremisesConfigBuilder();
            var variables = new Dictionary<string, object>();
            var deploymentConfigs = new Dictionary<string, IEnumerable<string>>();

            for (var i = 2; i < args.Length; i++)
            {
                // Each option takes the arguments up to the next option.
                var values = args.Skip(i + 1).TakeWhile(a => !a.StartsWith("--")).ToList();
                // pair stays null unless the option has exactly one value, and the split happens
                // at the first '=' only, so '--var a=b=c' sets a to 'b=c'.
                var pair = values.Count == 1 ? values[0].Split(new[] { '=' }, 2) : null;
                if (args[i] == "--table" && values.Count >= 3)
                {
                    // Single throws unless the factory offers exactly one item builder.
                    var table = (TableCollectionItemConfigBuilder)factory.DocumentDeploymentItemConfigBuilders().Single();
                    table.TableName = values[0];
                    table.RowXPath = values[1];
                    table.ColumnXPaths.AddRange(values.Skip(2));
                    // Tables whose builder has the same Name collect under one key, in argument
                    // order, as a list of XML configs.
                    deploymentConfigs[table.Name] = deploymentConfigs.TryGetValue(table.Name, out var tables)
                        ? tables.Append(table.ToXml()).ToList()
                        : new List<string> { table.ToXml() };
                }
                else if (args[i] == "--var" && pair?.Length == 2)
                {
                    variables[pair[0]] = pair[1];
                }
                else if (args[i] == "--setting" && pair?.Length == 2)
                {
                    onPremisesConfig.Data[pair[0]] = pair[1];
                }
                else
                {
                    // An unknown option, or a known one with the wrong number of values, ends the
                    // run with the usage text.
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                // Skips the values just read: with '--var x=1' at index 2, i becomes 3 and the
                // loop's increment moves it to 4, the next option.
                i += values.Count;
            }

            var runtime = factory.Runtime();
            runtime.Initialize();
            runtime.SetSettings(runtimeConfig.ToXml(), onPremisesConfig.ToXml());
            ((IDebugOutputProducer)runtime).OnDebugOutputProduced += text => Console.WriteLine("echo: " + text);
            ((IEventProducer)runtime).OnEventProduced += businessEvent =>
                Console.WriteLine("event: " + businessEvent.Name + " " + string.Join(", ", businessEvent.Data));
            Console.WriteLine(runtime.Run(File.ReadAllText(positional[1]), deploymentConfigs, variables));
            return 0;
        }
    }
}
