// Example of the Import library: a NUDS record (the shipped sample, or a file given as the first
// argument) is parsed and composed into the French catalogue description, then a photo licence
// (the second argument, default "CC BY-SA 4.0") is classified as Numista imports do.
using AncientDesk.Import.Nomisma;
using AncientDesk.Import.Numista;
using AncientDesk.Import.Ocre;

var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample.nuds.xml");
var nuds = AnsNudsParser.Parse(File.ReadAllText(path));

Console.WriteLine(FrenchNumismatics.Compose(
    nuds.Authority,
    NumismaticNormalizer.Denomination(nuds.Denomination ?? ""),
    NumismaticNormalizer.Material(nuds.Material ?? ""),
    nuds.Mint, nuds.DateFrom, nuds.DateTo,
    nuds.ObverseLegend, nuds.ObverseType, nuds.ReverseLegend, nuds.ReverseType));

var licence = NumistaLicense.ClassifyByName(args.Length > 1 ? args[1] : "CC BY-SA 4.0");
Console.WriteLine();
Console.WriteLine($"Licence : {licence.LicenseName} ({licence.LicenseUrl ?? "-"}), " +
    $"usage commercial {(licence.CommercialUseAllowed ? "oui" : "non")}, " +
    $"attribution {(licence.RequiresAttribution ? "requise" : "non requise")}, " +
    $"importable {(licence.IsFreelyReusable ? "oui" : "non")}");
