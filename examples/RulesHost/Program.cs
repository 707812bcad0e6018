using System.Globalization;
using System.Reflection;

// Does the host's part: loads the rules DLL at run time, runs the rule for one edited parameter and asks for its
// conditional maximum, both through dynamic. Names are given as the library's Module gives them (the id's decimal text).
// usage: RulesHost [--dll PATH] PARAMETER VALUE [NAME=VALUE ...]
var rest = args.ToList();
var dllPath = Path.Combine(AppContext.BaseDirectory, "DradeRen.dll");
int at = rest.IndexOf("--dll");
if (at >= 0 && at + 1 < rest.Count)
{
    dllPath = rest[at + 1];
    rest.RemoveRange(at, 2);
}
if (rest.Count < 2)
{
    Console.WriteLine("usage: RulesHost [--dll PATH] PARAMETER VALUE [NAME=VALUE ...]");
    return 1;
}

var par = rest[0];
var val = double.Parse(rest[1], CultureInfo.InvariantCulture);
var iList = new Dictionary<string, double>();
foreach (var pair in rest.Skip(2))
{
    var parts = pair.Split('=', 2);
    iList[parts[0]] = double.Parse(parts[1], CultureInfo.InvariantCulture);
}

var dll = Assembly.LoadFile(Path.GetFullPath(dllPath));
var type = dll.GetExportedTypes().First(t => t.Name == "Rules");
dynamic rules = Activator.CreateInstance(type);

Dictionary<string, double> oList;
int ret = rules.ExecRule(par, val, iList, out oList);
Console.WriteLine("ExecRule -> " + ret);
foreach (var kv in oList)
    Console.WriteLine("  " + kv.Key + " = " + kv.Value.ToString(CultureInfo.InvariantCulture));
double max = rules.GetConditionalMaxValue(par, iList);
Console.WriteLine("GetConditionalMaxValue -> " + max.ToString(CultureInfo.InvariantCulture));
return 0;
