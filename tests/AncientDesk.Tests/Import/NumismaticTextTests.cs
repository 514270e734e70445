/*
 * Pins the text helpers used by the importers. These are FrenchNumismatics for authority names,
 * description translation and the composed French notice; NomismaUri for slugs and labels;
 * NumismaticNormalizer for metals and denominations; and ImportReport's summary and anomalies CSV.
 * Every check is a pure call compared with a literal expected value.
 */
using AncientDesk.Import;
using AncientDesk.Import.Nomisma;
using Xunit;

namespace AncientDesk.Tests.Import;

public class NumismaticTextTests
{
    [Fact]
    public void Authority_takes_the_french_form_and_keeps_an_unknown_name()
    {
        // The lookup ignores surrounding spaces and case, an unknown name is returned as given,
        // and null gives null.
        Assert.Equal("Marc Aurèle", FrenchNumismatics.Authority(" marcus aurelius "));
        Assert.Equal("Vercingetorix", FrenchNumismatics.Authority("Vercingetorix"));
        Assert.Null(FrenchNumismatics.Authority(null));
    }

    [Fact]
    public void Description_is_translated_with_agreeing_epithets_and_elision()
    {
        // Epithets agree with the noun: "laurée" with feminine tête, "lauré, drapé, cuirassé" with
        // masculine buste. "de" elides before a vowel, and "right" and "l." become à droite and à
        // gauche.
        Assert.Equal("Tête laurée d'Auguste à droite", FrenchNumismatics.TranslateDescription("Laureate head of Augustus right"));
        Assert.Equal("Buste lauré, drapé, cuirassé de Septime Sévère à gauche",
            FrenchNumismatics.TranslateDescription("laureate, draped and cuirassed bust of Septimius Severus l."));
        // A blank description gives null, not an empty string.
        Assert.Null(FrenchNumismatics.TranslateDescription(" "));
    }

    [Fact]
    public void Compose_writes_the_type_then_each_face_as_a_paragraph()
    {
        // Type line first, then one paragraph per face, separated by blank lines. A face with only
        // a legend gives just the quoted legend. Dates 14 and 37 read "entre 14 et 37 apr. J.-C.".
        Assert.Equal(
            "Denier en argent de Tibère, frappé à Lugdunum entre 14 et 37 apr. J.-C.\n\n" +
            "Avers : « TI CAESAR DIVI AVG F AVGVSTVS ». Tête laurée de Tibère à droite.\n\n" +
            "Revers : « PONTIF MAXIM ».",
            FrenchNumismatics.Compose("Tiberius", "Denier", "Argent", "Lugdunum", 14, 37,
                "TI CAESAR DIVI AVG F AVGVSTVS", "Laureate head of Tiberius right", "PONTIF MAXIM", null));
        // No denomination, a Gaulish region, one date and no faces.
        Assert.Equal("Monnaie en potin, frappé en Gaule Belgique vers 60 av. J.-C.",
            FrenchNumismatics.Compose(null, null, "Potin", "Gaule Belgique", null, -60, null, null, " ", null));
        // When the start equals the end, the date reads "en 44 av. J.-C.". With no mint or
        // material the sentence stops after the denomination. In the case above, a missing start
        // gives "vers", a missing denomination gives "Monnaie", and a blank description counts as
        // no face.
        Assert.Equal("Statère en 44 av. J.-C.", FrenchNumismatics.Compose(null, "Statère", null, null, -44, -44, null, null, null, null));
    }

    [Fact]
    public void Nomisma_uri_gives_its_slug_and_label()
    {
        // A trailing slash is ignored when taking the last path segment.
        Assert.Equal("denarius", NomismaUri.Slug("http://nomisma.org/id/denarius/"));
        // Underscores become spaces and words are capitalised, while "ae3" is upper-cased whole.
        // An empty URI gives null.
        Assert.Equal("Quarter Stater", NomismaUri.Label("http://nomisma.org/id/quarter_stater"));
        Assert.Equal("AE3", NomismaUri.Label("http://nomisma.org/id/ae3"));
        Assert.Null(NomismaUri.Label(""));
    }

    [Fact]
    public void Normalizer_maps_nomisma_codes_and_english_to_french_and_keeps_the_rest()
    {
        // Lowercase "or" is read as a code (Orichalque), not as the French word for gold, while "
        // gold " is trimmed and translated to Or. An unknown metal is kept unchanged.
        Assert.Equal(("Argent", "Orichalque", "Or", "unobtainium"),
            (NumismaticNormalizer.Material("AR"), NumismaticNormalizer.Material("or"), NumismaticNormalizer.Material(" gold "),
             NumismaticNormalizer.Material("unobtainium")));
        // "quarter stater" is translated, but the underscored "quarter_stater" is not recognised
        // and is kept as given.
        Assert.Equal(("Denier", "Quart de statère", "quarter_stater"),
            (NumismaticNormalizer.Denomination(" Denarius"), NumismaticNormalizer.Denomination("quarter stater"),
             NumismaticNormalizer.Denomination("quarter_stater")));
    }

    [Fact]
    public void Import_report_sums_up_and_lists_anomalies_as_quoted_csv()
    {
        var report = new ImportReport { Source = "OCRE", RecordsRead = 12, RecordsImported = 9, Duplicates = 2, MissingMint = 1 };
        report.AddAnomaly("ric.1(2).aug.1a", "no mint");
        report.AddAnomaly("ric \"2\"", "date, unreadable");

        // The summary begins with the source name.
        var summary = report.ToSummary();
        Assert.StartsWith("OCRE", summary);
        // Labels are padded to a fixed width so the counts line up in a column.
        Assert.Contains("Records imported      9", summary);
        Assert.Contains("Missing mint          1", summary);
        // Every field is quoted, inner quotes are doubled, commas stay inside their quotes, and
        // each line, the last included, ends with Environment.NewLine.
        Assert.Equal(string.Join(Environment.NewLine, "id,reason", "\"ric.1(2).aug.1a\",\"no mint\"", "\"ric \"\"2\"\"\",\"date, unreadable\"", ""),
            report.ToAnomaliesCsv());
    }
}
