/*
 * Holds two fixed lists of authority names, Roman emperors and Gaulish peoples, and exposes them
 * as one combined sequence.
 */
namespace AncientDesk.App.ViewModels;

/// <summary>
/// Authority labels: Roman emperors followed by Gaulish peoples,
/// kept in one list so the autocomplete behaves the same either way.
/// </summary>
public static class AuthorityCatalog
{
    /// <summary>Roman emperors, in reign order.</summary>
    public static readonly string[] Emperors =
    [
        "Augustus", "Tiberius", "Caligula", "Claudius", "Nero", "Galba", "Otho", "Vitellius",
        "Vespasian", "Titus", "Domitian", "Nerva", "Trajan", "Hadrian", "Antoninus Pius",
        "Marcus Aurelius", "Lucius Verus", "Commodus", "Pertinax", "Didius Julianus", "Septimius Severus",
        "Caracalla", "Geta", "Macrinus", "Elagabalus", "Severus Alexander", "Maximinus Thrax",
        "Gordian III", "Philip I", "Trajan Decius", "Trebonianus Gallus", "Valerian",
        "Gallienus", "Claudius II", "Aurelian", "Tacitus", "Probus", "Carus", "Diocletian",
        "Maximian", "Constantius I", "Galerius", "Maxentius", "Licinius", "Constantine", "Constantine II",
        "Constans", "Constantius II", "Magnentius", "Julian", "Jovian", "Valentinian I", "Valens",
        "Gratian", "Valentinian II", "Theodosius I", "Arcadius", "Honorius"
    ];

    /// <summary>Gaulish peoples.</summary>
    public static readonly string[] GaulishPeoples =
    [
        "Abrincates", "Aduatuques", "Allobroges", "Ambiani", "Andécaves", "Arvernes", "Atrébates",
        "Aulerques", "Aulerques Cénomans", "Aulerques Diablintes", "Aulerques Éburovices",
        "Baïocasses", "Bellovaques", "Bituriges", "Cadurques", "Calètes", "Carnutes", "Catuslugi",
        "Coriosolites", "Durocasses", "Elusates", "Leuques", "Lexoviens", "Lingons", "Lémovices",
        "Meldes", "Morins", "Médiomatriques", "Ménapiens", "Namnètes", "Nerviens", "Nitiobroges",
        "Osismes", "Parisii", "Pictons", "Pétrocores", "Riedones", "Rutènes", "Rèmes", "Salyens",
        "Santons", "Sardones", "Sotiates", "Suessions", "Ségusiaves", "Sénons", "Séquanes",
        "Trévires", "Turons", "Unelles", "Volques Arécomiques", "Volques Tectosages", "Véliocasses",
        "Vénètes", "Éburons", "Éduens", "Élisyques"
    ];

    /// <summary>
    /// Concat is lazy, so every enumeration reads both arrays afresh. All emperors come first, then
    /// all peoples, each in array order, with no sorting or de-duplication.
    /// </summary>
    public static IEnumerable<string> All => Emperors.Concat(GaulishPeoples);
}
