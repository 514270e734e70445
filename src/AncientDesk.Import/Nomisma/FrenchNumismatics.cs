/*
 * Turns English coin-type data into French text. Authority maps a ruler or mint name through a
 * fixed table, TranslateDescription rewrites a free-text design description, and Compose builds a
 * type description of up to three paragraphs from them. TranslateDescription runs one string
 * through a fixed chain of passes: abbreviated orientations, multi-word phrases longest first,
 * head/bust groups whose adjectives agree with the French noun, ruler names, deity names, then a
 * word-by-word glossary, followed by regex clean-up of doubled articles, spacing, punctuation and
 * elision. Each pass sees the output of the earlier ones, so the order of passes decides which
 * table wins when they overlap. All tables and compiled regexes are static readonly and are built
 * once, when the class is first used. Compose calls Authority for the heading, FormatPeriod for
 * the dates and ComposeFace, which calls TranslateDescription, for the obverse and reverse.
 */
namespace AncientDesk.Import.Nomisma;

using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Traduction déterministe EN → FR des champs numismatiques RIC pour la vue
/// Profession (la Wikibase nomisma est essentiellement anglaise).
///
///   • AUCUN réseau, AUCUNE clé d'API : tables statiques (autorités, divinités,
///     locutions, glossaire mot à mot) et accord des épithètes de « head/bust ».
///
/// Déterminisme : les remplacements par table passent par OrderByDescending
/// (longueur décroissante des clés) → sortie identique à chaque exécution.
/// </summary>
public static class FrenchNumismatics
{
    /// <summary>Autorité (empereur, atelier) → forme française reconnue, casse indifférente.</summary>
    static readonly Dictionary<string, string> Authorities =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // --- Empereurs romains ---
            ["Antoninus Pius"] = "Antonin le Pieux",
            ["Marcus Aurelius"] = "Marc Aurèle",
            ["Lucius Verus"] = "Lucius Vérus",
            ["Septimius Severus"] = "Septime Sévère",
            ["Severus Alexander"] = "Sévère Alexandre",
            ["Maximinus Thrax"] = "Maximin le Thrace",
            ["Maximinus I"] = "Maximin Ier",
            ["Maximinus II"] = "Maximin Daïa",
            ["Philip the Arab"] = "Philippe l'Arabe",
            ["Philip I"] = "Philippe l'Arabe",
            ["Philip II"] = "Philippe II",
            ["Trajan Decius"] = "Trajan Dèce",
            ["Herennius Etruscus"] = "Hérennius Étruscus",
            ["Trebonianus Gallus"] = "Trébonien Galle",
            ["Claudius II"] = "Claude II le Gothique",
            ["Constantius Chlorus"] = "Constance Chlore",
            ["Constantius I"] = "Constance Chlore",
            ["Maximinus Daia"] = "Maximin Daïa",
            ["Constantine I"] = "Constantin Ier",
            ["Constantine II"] = "Constantin II",
            ["Constantius II"] = "Constance II",
            ["Constantius Gallus"] = "Constance Galle",
            ["Valentinian I"] = "Valentinien Ier",
            ["Valentinian II"] = "Valentinien II",
            ["Theodosius I"] = "Théodose Ier",
            ["Magnus Maximus"] = "Magnus Maximus",
            ["Faustina the Younger"] = "Faustine la Jeune",
            ["Faustina II"] = "Faustine la Jeune",
            ["Faustina the Elder"] = "Faustine l'Ancienne",
            ["Faustina I"] = "Faustine l'Ancienne",
            ["Julia Domna"] = "Julia Domna",
            ["Julia Maesa"] = "Julia Maesa",
            ["Julia Mamaea"] = "Julia Mamaea",
            ["Julia Soaemias"] = "Julia Soaemias",
            ["Otacilia Severa"] = "Otacilia Severa",
            ["Herennia Etruscilla"] = "Hérennia Étruscilla",
            ["Didius Julianus"] = "Didius Julianus",
            ["Gordian I"] = "Gordien Ier",
            ["Gordian II"] = "Gordien II",
            ["Gordian III"] = "Gordien III",
            ["Tetricus I"] = "Tétricus Ier",
            ["Tetricus II"] = "Tétricus II",
            ["Severus II"] = "Sévère II",
            ["Licinius II"] = "Licinius II",
            // Formes simples (empereur seul)
            ["Augustus"] = "Auguste",
            ["Tiberius"] = "Tibère",
            ["Caligula"] = "Caligula",
            ["Claudius"] = "Claude",
            ["Nero"] = "Néron",
            ["Galba"] = "Galba",
            ["Otho"] = "Othon",
            ["Vitellius"] = "Vitellius",
            ["Vespasian"] = "Vespasien",
            ["Titus"] = "Titus",
            ["Domitian"] = "Domitien",
            ["Nerva"] = "Nerva",
            ["Trajan"] = "Trajan",
            ["Hadrian"] = "Hadrien",
            ["Commodus"] = "Commode",
            ["Pertinax"] = "Pertinax",
            ["Caracalla"] = "Caracalla",
            ["Geta"] = "Géta",
            ["Macrinus"] = "Macrin",
            ["Diadumenian"] = "Diaduménien",
            ["Elagabalus"] = "Élagabal",
            ["Maximinus"] = "Maximin",
            ["Pupienus"] = "Pupien",
            ["Balbinus"] = "Balbin",
            ["Hostilian"] = "Hostilien",
            ["Volusian"] = "Volusien",
            ["Aemilian"] = "Émilien",
            ["Valerian"] = "Valérien",
            ["Gallienus"] = "Gallien",
            ["Saloninus"] = "Saloninus",
            ["Salonina"] = "Salonine",
            ["Postumus"] = "Postume",
            ["Victorinus"] = "Victorin",
            ["Quintillus"] = "Quintille",
            ["Aurelian"] = "Aurélien",
            ["Tacitus"] = "Tacite",
            ["Florian"] = "Florien",
            ["Probus"] = "Probus",
            ["Carus"] = "Carus",
            ["Carinus"] = "Carin",
            ["Numerian"] = "Numérien",
            ["Diocletian"] = "Dioclétien",
            ["Maximian"] = "Maximien Hercule",
            ["Galerius"] = "Galère",
            ["Maxentius"] = "Maxence",
            ["Licinius"] = "Licinius",
            ["Crispus"] = "Crispus",
            ["Constans"] = "Constant Ier",
            ["Magnentius"] = "Magnence",
            ["Vetranio"] = "Vétranion",
            ["Decentius"] = "Décence",
            ["Julian"] = "Julien",
            ["Jovian"] = "Jovien",
            ["Valens"] = "Valens",
            ["Gratian"] = "Gratien",
            ["Arcadius"] = "Arcadius",
            ["Honorius"] = "Honorius",
            // Impératrices, princesses et princes.
            ["Lucilla"] = "Lucille",
            ["Crispina"] = "Crispine",
            ["Mariniana"] = "Mariniana",
            ["Helena"] = "Hélène",
            ["Fausta"] = "Fausta",
            ["Aelius"] = "Aelius",
            ["Livia"] = "Livie",
            ["Constantius"] = "Constance",
            ["Sabina"] = "Sabine",
            // Atelier.
            ["Constantinopolis"] = "Constantinople",
            // --- Autorités non impériales ---
            ["Caesar"] = "César",
            ["Julius Caesar"] = "Jules César",
            ["Mark Antony"] = "Marc Antoine",
            ["Lepidus"] = "Lépide",
            ["Pompey"] = "Pompée",
            ["Brutus"] = "Brutus",
            ["Sulla"] = "Sylla",
            ["Claudius Gothicus"] = "Claude II le Gothique",
            ["Claudius II Gothicus"] = "Claude II le Gothique",
        };

    /// <summary>Divinités et personnifications — forme française reconnue.</summary>
    static readonly Dictionary<string, string> Deities =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Bonus Eventus"] = "Bonus Eventus",
            ["Victory"] = "la Victoire",
            ["Victoria"] = "la Victoire",
            ["Peace"] = "la Paix",
            ["Pax"] = "la Paix",
            ["Fortune"] = "la Fortune",
            ["Fortuna"] = "la Fortune",
            ["Providence"] = "la Providence",
            ["Providentia"] = "la Providence",
            ["Piety"] = "la Piété",
            ["Pietas"] = "la Piété",
            ["Equity"] = "l'Équité",
            ["Aequitas"] = "l'Équité",
            ["Liberality"] = "la Libéralité",
            ["Liberalitas"] = "la Libéralité",
            ["Liberty"] = "la Liberté",
            ["Libertas"] = "la Liberté",
            ["Hope"] = "l'Espérance",
            ["Spes"] = "l'Espérance",
            ["Salus"] = "Salus",
            ["Abundance"] = "l'Abondance",
            ["Abundantia"] = "l'Abondance",
            ["Justice"] = "la Justice",
            ["Iustitia"] = "la Justice",
            ["Nobility"] = "la Noblesse",
            ["Eternity"] = "l'Éternité",
            ["Aeternitas"] = "l'Éternité",
            ["Happiness"] = "la Félicité",
            ["Felicitas"] = "la Félicité",
            ["Concord"] = "la Concorde",
            ["Concordia"] = "la Concorde",
            ["Virtus"] = "la Virtus",
            ["Annona"] = "l'Annone",
            ["Securitas"] = "la Sécurité",
            ["Security"] = "la Sécurité",
            ["Laetitia"] = "l'Allégresse",
            ["Moneta"] = "Moneta",
            ["Roma"] = "Rome",
            ["Uberitas"] = "l'Ubérité",
            ["Ops"] = "Ops",
            ["Juno"] = "Junon",
            ["Iuno"] = "Junon",
            ["Minerva"] = "Minerve",
            ["Venus"] = "Vénus",
            ["Diana"] = "Diane",
            ["Ceres"] = "Cérès",
            ["Vesta"] = "Vesta",
            ["Luna"] = "Luna",
            ["Cybele"] = "Cybèle",
            ["Isis"] = "Isis",
            ["Africa"] = "l'Afrique",
            ["Carthage"] = "Carthage",
            ["Jupiter"] = "Jupiter",
            ["Iuppiter"] = "Jupiter",
            ["Mars"] = "Mars",
            ["Hercules"] = "Hercule",
            ["Apollo"] = "Apollon",
            ["Mercury"] = "Mercure",
            ["Mercurius"] = "Mercure",
            ["Neptune"] = "Neptune",
            ["Sol"] = "Sol",
            ["Genius"] = "le Génie",
            ["Liber"] = "Liber",
            ["Bacchus"] = "Bacchus",
            ["Janus"] = "Janus",
            ["Saturn"] = "Saturne",
            ["Serapis"] = "Sérapis",
            ["Aesculapius"] = "Esculape",
            ["Nilus"] = "le Nil",
            ["Tiber"] = "le Tibre",
            ["Oriens"] = "Oriens",
            ["Dioscuri"] = "les Dioscures",
            ["emperor"] = "l'empereur",
            ["empress"] = "l'impératrice",
            ["Fides"] = "la Fidélité",
            ["Honos"] = "l'Honneur",
            ["Pudicitia"] = "la Pudeur",
            ["Tyche"] = "la Tyché",
            ["Fecunditas"] = "la Fécondité",
            ["Hilaritas"] = "l'Hilarité",
        };

    /// <summary>Adjectifs numismatiques EN : (féminin, masculin).</summary>
    static readonly Dictionary<string, (string Fem, string Masc)> Adjectives =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["laureate"] = ("laurée", "lauré"),
            ["radiate"] = ("radiée", "radié"),
            ["draped"] = ("drapée", "drapé"),
            ["cuirassed"] = ("cuirassée", "cuirassé"),
            ["diademed"] = ("diadémée", "diadémé"),
            ["bare"] = ("nue", "nu"),
            ["helmeted"] = ("casquée", "casqué"),
            ["veiled"] = ("voilée", "voilé"),
            ["bearded"] = ("barbue", "barbu"),
            ["turreted"] = ("tourelée", "tourelé"),
            ["winged"] = ("ailée", "ailé"),
            ["horned"] = ("cornue", "cornu"),
            ["pearl-diademed"] = (
                "coiffée du diadème perlé",
                "coiffé du diadème perlé"
            ),
            ["rosette-diademed"] = (
                "coiffée du diadème à rosettes",
                "coiffé du diadème à rosettes"
            ),
            ["nude"] = ("nue", "nu"),
            ["naked"] = ("nue", "nu"),
        };

    /// <summary>
    /// Adjective keys are ordered longest first, so in the alternation built from them a longer key
    /// is tried before a shorter one at the same position. Static field initializers run in textual
    /// order, so this field must stay below Adjectives and above AdjAlt and LeadHeadRegex, which
    /// read it.
    /// </summary>
    static readonly string[] AdjWords = Adjectives.Keys
        .OrderByDescending(k => k.Length)
        .ToArray();

    /// <summary>
    /// A single non-capturing alternation of every escaped adjective key. LeadHeadRegex uses it to
    /// find runs of epithets before head or bust, and AdjFinder uses it to pull each epithet back
    /// out of such a run. Escaping keeps hyphenated keys such as "pearl-diademed" literal.
    /// </summary>
    static readonly string AdjAlt =
        "(?:" + string.Join("|", AdjWords.Select(Regex.Escape)) + ")";

    /// <summary>« head/bust » avec ses épithètes : « veiled bust », « laureate,
    /// draped bust ».</summary>
    static readonly Regex LeadHeadRegex = new(
        $@"\b(?<adjs>{AdjAlt}(?:(?:,\s*|\s+and\s+|\s+){AdjAlt})*)\s+(?<noun>head|bust)\b(?<of>\s+of)?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Used only on the text of a LeadHeadRegex match's adjs group, where it yields each adjective
    /// in source order. Because the longest keys come first, "pearl-diademed" is found whole rather
    /// than as "diademed".
    /// </summary>
    static readonly Regex AdjFinder = new(AdjAlt,
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A token starts with a letter and may contain apostrophes and hyphens. This keeps
    /// "she-wolf", "lion's" and "chi-rho" whole for the glossary lookup. Accented letters stay in
    /// the token, so a French word made by an earlier pass ("cuirassé") is not cut to an English
    /// stem ("cuirass").
    /// </summary>
    static readonly Regex WordRegex = new(@"\p{L}[\p{L}'-]*", RegexOptions.Compiled);

    /// <summary>Locutions : (anglais RIC, français). Appliquées par longueur
    /// décroissante pour ne pas être coupées par leurs propres sous-chaînes.</summary>
    static readonly (string En, string Fr)[] Phrases =
    [
        // Bordure
        ("border of dots", "grènetis"), ("border of pellets", "grènetis"),
        ("dotted border", "grènetis"), ("beaded border", "grènetis"), ("pearl border", "grènetis"),
        ("linear border", "listel"), ("line border", "listel"),
        // Mains — avant « right hand » / « left hand »
        ("in extended right hand", "de la main droite tendue"), ("in extended left hand", "de la main gauche tendue"),
        ("on extended right hand", "sur la main droite tendue"), ("on extended left hand", "sur la main gauche tendue"),
        ("in his right hand", "de la main droite"), ("in his left hand", "de la main gauche"),
        ("in her right hand", "de la main droite"), ("in her left hand", "de la main gauche"),
        ("in right hand", "de la main droite"), ("in left hand", "de la main gauche"),
        ("with right hand", "de la main droite"), ("with left hand", "de la main gauche"),
        ("in both hands", "des deux mains"), ("with both hands", "des deux mains"),
        ("in each hand", "dans chaque main"), ("in right", "de la main droite"),
        ("in left", "de la main gauche"),
        // Position et épaules
        ("over left shoulder", "sur l'épaule gauche"), ("over right shoulder", "sur l'épaule droite"),
        ("across left shoulder", "en travers de l'épaule gauche"), ("across right shoulder", "en travers de l'épaule droite"),
        ("right shoulder", "épaule droite"), ("left shoulder", "épaule gauche"),
        ("left arm", "le bras gauche"), ("right arm", "le bras droit"),
        ("right hand", "main droite"), ("left hand", "main gauche"),
        ("right foot", "pied droit"), ("left foot", "pied gauche"),
        ("right knee", "genou droit"), ("left knee", "genou gauche"),
        // Postures — locutions prépositionnelles avant les gérondifs
        ("standing front", "debout de face"), ("standing facing", "debout de face"),
        ("standing left", "debout à gauche"), ("standing right", "debout à droite"),
        ("seated left", "assis à gauche"), ("seated right", "assis à droite"),
        ("seated facing", "assis de face"),
        ("enthroned facing", "trônant de face"), ("enthroned left", "trônant à gauche"),
        ("enthroned right", "trônant à droite"),
        ("reclining left", "allongé à gauche"), ("reclining right", "allongé à droite"),
        ("advancing left", "s'avançant à gauche"), ("advancing right", "s'avançant à droite"),
        ("walking left", "marchant à gauche"), ("walking right", "marchant à droite"),
        ("running left", "courant à gauche"), ("running right", "courant à droite"),
        ("galloping right", "au galop à droite"), ("galloping left", "au galop à gauche"),
        ("on horseback", "à cheval"), ("on ship", "sur un navire"),
        ("in quadriga", "dans un quadrige"), ("in biga", "dans un bige"),
        // Tenue et scènes
        ("in military attire", "en tenue militaire"), ("in military dress", "en tenue militaire"),
        ("military attire", "tenue militaire"), ("military dress", "tenue militaire"),
        ("long robe", "une longue robe"), ("wild beast fight", "combat de bêtes sauvages"),
        ("in foreground", "au premier plan"), ("in background", "à l'arrière-plan"),
        ("one man", "un homme"), ("second man", "un second homme"),
        ("either side", "de part et d'autre"), ("on either side", "de part et d'autre"),
        ("facing each other", "se faisant face"), ("toward each other", "l'un vers l'autre"),
        ("towards each other", "l'un vers l'autre"), ("each other", "l'un l'autre"),
        ("facing front", "de face"), ("seen from behind", "vu de dos"),
        ("point of neck", "la pointe du cou"), ("back of head", "l'arrière de la tête"),
        ("on top of", "au sommet de"), ("top of", "le sommet de"),
        // Nominaux composés
        ("olive branch", "un rameau d'olivier"), ("olive-branch", "un rameau d'olivier"),
        ("palm branch", "une palme"), ("ears of corn", "des épis de blé"),
        ("corn-ears", "des épis de blé"), ("corn ears", "des épis de blé"),
        ("legionary eagle", "une aigle légionnaire"), ("legionary standard", "une enseigne légionnaire"),
        ("transverse spear", "une lance transversale"), ("vertical spear", "une lance verticale"),
        ("reversed spear", "une lance renversée"), ("inverted spear", "une lance renversée"),
        ("inverted vertical spear", "une lance verticale renversée"),
        ("round shield", "un bouclier rond"), ("vertical sceptre", "un sceptre vertical"),
        ("transverse sceptre", "un sceptre transversal"), ("short sceptre", "un sceptre court"),
        ("long sceptre", "un long sceptre"), ("curule chair", "une chaise curule"),
        ("laurel wreath", "une couronne de laurier"), ("rostral column", "une colonne rostrale"),
        ("low seat", "un siège bas"), ("camp gate", "une porte de camp"),
        ("city gate", "une porte de ville"), ("pearl-diadem", "un diadème perlé"),
        // Gestes et attitudes
        ("looking upward", "le regard tourné vers le ciel"), ("looking up", "le regard levé"),
        ("set on globe", "posé sur un globe"), ("set on ground", "posé sur le sol"),
        ("set on", "posé sur"), ("resting on", "appuyé sur"), ("leaning on", "appuyé sur"),
        ("foot set on", "le pied posé sur"), ("foot on", "le pied sur"),
        ("raising right hand", "levant la main droite"), ("raising left hand", "levant la main gauche"),
        ("hands tied behind back", "les mains liées derrière le dos"), ("hands tied", "les mains liées"),
        ("propping up", "soutenant"), ("pouring liquid", "versant un liquide"),
        ("out of", "de"), ("at feet", "aux pieds"), ("at foot", "au pied"),
        ("to waist", "jusqu'à la taille"), ("nude to waist", "nu jusqu'à la taille"),
        ("to right", "à droite"), ("to left", "à gauche"), ("to front", "de face"),
        ("in field", "dans le champ"), ("on left", "à gauche"), ("on right", "à droite"),
        ("within laurel wreath", "dans une couronne de laurier"), ("priestly robes", "vêtements sacerdotaux"),
        ("jugate busts", "bustes accolés"), ("legs crossed", "les jambes croisées"),
        ("imperial mantle", "le manteau impérial"),
        ("surmounted by", "surmonté de"), ("about to place", "sur le point de placer"),
        ("about to", "sur le point de"), ("clasped right hands", "mains droites jointes"),
        ("clasped hands", "mains jointes"), ("clasping hand of", "serrant la main de"),
        ("crested and diademed helmet", "un casque à cimier et diadémé"),
        ("crested helmet", "un casque à cimier"), ("nape of neck", "la nuque"),
        ("hair in knot", "les cheveux en chignon"), ("corn wreathed", "couronné d'épis"),
        ("oak-wreath", "une couronne de chêne"), ("oak wreath", "une couronne de chêne"),
        ("partly seen", "partiellement visible"), ("right leg bare", "la jambe droite nue"),
        ("left leg bare", "la jambe gauche nue"), ("legend surrounding", "légende entourant"),
        ("coiled round", "enroulé autour de"), ("wound round", "enroulé autour de"),
        ("to head", "vers la tête"), ("mantle behind", "un manteau derrière"),
        ("with attributes of", "aux attributs de"), ("male head of", "tête masculine de"),
        ("female head of", "tête féminine de"), ("male head", "tête masculine"),
        ("female head", "tête féminine"), ("male bust", "buste masculin"),
        ("female bust", "buste féminin"), ("wounded boar", "un sanglier blessé"),
        ("flying victory", "la Victoire volante"), ("holding reins", "tenant les rênes"),
        ("wolf's head", "la tête du loup"), ("about to alight on", "sur le point de se poser sur"),
        ("alight on", "se poser sur"), ("head turned to left", "tête tournée à gauche"),
        ("head turned to right", "tête tournée à droite"), ("band of pearls", "un bandeau de perles"),
        ("circlet of pearls", "un diadème de perles"), ("row of pearls", "une rangée de perles"),
        ("in a bun", "en chignon"), ("in bun", "en chignon"),
        ("down cheek", "le long de la joue"), ("nearly vertical", "presque vertical"),
        ("tucked behind", "rentré derrière"), ("over shoulders", "sur les épaules"),
        ("over forehead", "sur le front"), ("hair waved", "la chevelure ondulée"),
        ("hair elaborately", "la chevelure richement"),
        ("lion's skin", "une peau de lion"), ("lion skin", "une peau de lion"),
        ("fallen enemy", "un ennemi à terre"), ("fallen foe", "un ennemi à terre"),
        ("steering oar", "une rame-gouvernail"),
    ];

    /// <summary>
    /// The phrase table is sorted by English length, longest first. OrderByDescending is stable, so
    /// phrases of equal length keep their declaration order. This sort lets "inverted vertical
    /// spear" become "une lance verticale renversée" before the shorter "vertical spear" could turn
    /// it into "inverted une lance verticale", and lets "on either side" be taken whole before
    /// "either side".
    /// </summary>
    static readonly (string En, string Fr)[] PhrasesSorted = Phrases
        .OrderByDescending(p => p.En.Length).ToArray();

    /// <summary>Glossaire mot à mot (genre des nominaux au singulier), appliqué
    /// en dernier aux mots restés en anglais.</summary>
    static readonly Dictionary<string, string> Words =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["right"] = "à droite", ["left"] = "à gauche", ["facing"] = "de face",
            ["front"] = "de face", ["holding"] = "tenant", ["standing"] = "debout",
            ["seated"] = "assis", ["enthroned"] = "trônant", ["reclining"] = "allongé",
            ["advancing"] = "s'avançant", ["walking"] = "marchant", ["running"] = "courant",
            ["galloping"] = "au galop", ["prancing"] = "cabré", ["rearing"] = "cabré",
            ["flying"] = "volant", ["resting"] = "appuyant", ["leaning"] = "appuyé",
            ["raising"] = "levant", ["wearing"] = "portant", ["dragging"] = "traînant",
            ["crowning"] = "couronnant", ["sacrificing"] = "sacrifiant",
            ["pouring"] = "versant", ["feeding"] = "nourrissant", ["attacks"] = "attaque",
            ["attacking"] = "attaquant", ["kneeling"] = "agenouillé", ["looking"] = "regardant",
            ["turned"] = "tournée", ["inscribed"] = "inscrit", ["set"] = "posé",
            ["coiled"] = "enroulé", ["bound"] = "lié", ["chained"] = "enchaîné",
            ["tied"] = "liées", ["crowned"] = "couronné",
            ["emperor"] = "l'empereur", ["empress"] = "l'impératrice", ["priest"] = "un prêtre",
            ["man"] = "homme", ["men"] = "hommes", ["woman"] = "femme",
            ["figure"] = "un personnage", ["figures"] = "personnages",
            ["soldier"] = "un soldat", ["soldiers"] = "soldats",
            ["head"] = "tête", ["heads"] = "les têtes", ["bust"] = "buste",
            ["busts"] = "bustes", ["hair"] = "la chevelure", ["beard"] = "la barbe",
            ["neck"] = "le cou", ["shoulder"] = "épaule", ["arm"] = "le bras",
            ["hand"] = "main", ["foot"] = "pied", ["feet"] = "pieds", ["knee"] = "genou",
            ["waist"] = "la taille", ["back"] = "le dos", ["leg"] = "la jambe",
            ["legs"] = "les jambes",
            ["globe"] = "un globe", ["sceptre"] = "un sceptre", ["scepter"] = "un sceptre",
            ["spear"] = "une lance", ["shield"] = "un bouclier", ["shields"] = "des boucliers",
            ["wreath"] = "une couronne", ["patera"] = "une patère",
            ["thunderbolt"] = "la foudre", ["eagle"] = "un aigle", ["altar"] = "un autel",
            ["caduceus"] = "un caducée", ["rudder"] = "un gouvernail",
            ["modius"] = "un modius", ["helmet"] = "un casque", ["standard"] = "une enseigne",
            ["standards"] = "des enseignes", ["club"] = "une massue", ["torch"] = "une torche",
            ["cornucopia"] = "une corne d'abondance", ["cornucopiae"] = "une corne d'abondance",
            ["palm"] = "une palme", ["branch"] = "un rameau", ["trophy"] = "un trophée",
            ["star"] = "une étoile", ["stars"] = "des étoiles", ["wheel"] = "une roue",
            ["crescent"] = "un croissant", ["column"] = "une colonne", ["throne"] = "un trône",
            ["pileus"] = "un pileus", ["rod"] = "une baguette", ["whip"] = "un fouet",
            ["bow"] = "un arc", ["arrow"] = "une flèche", ["sword"] = "une épée",
            ["distaff"] = "une quenouille", ["serpent"] = "un serpent",
            ["snake"] = "un serpent", ["lion"] = "un lion", ["lions"] = "des lions",
            ["horse"] = "un cheval", ["ship"] = "un navire", ["prow"] = "une proue",
            ["labarum"] = "un labarum", ["vexillum"] = "un vexillum",
            ["aquila"] = "une aigle légionnaire",
            ["plough"] = "une charrue", ["owl"] = "une chouette", ["bull"] = "un taureau",
            ["goat"] = "une chèvre", ["wolf"] = "un loup", ["boar"] = "un sanglier",
            ["panther"] = "une panthère", ["banner"] = "une bannière", ["robe"] = "une robe",
            ["robes"] = "des vêtements", ["diadem"] = "un diadème", ["crown"] = "une couronne",
            ["garland"] = "une guirlande", ["flower"] = "une fleur", ["scales"] = "une balance",
            ["fruits"] = "des fruits", ["poppy"] = "un pavot", ["rosette"] = "une rosette",
            ["lyre"] = "une lyre", ["tripod"] = "un trépied", ["liquid"] = "un liquide",
            ["chair"] = "une chaise",
            ["foreground"] = "premier plan", ["background"] = "arrière-plan",
            ["field"] = "le champ", ["exergue"] = "l'exergue", ["ground"] = "le sol",
            ["attire"] = "tenue", ["dress"] = "tenue", ["drapery"] = "draperie",
            ["cuirass"] = "une cuirasse", ["armour"] = "une armure", ["chlamys"] = "une chlamyde",
            ["turrets"] = "des tourelles", ["turret"] = "une tourelle", ["gate"] = "une porte",
            ["doors"] = "des portes", ["panels"] = "des panneaux", ["seat"] = "un siège",
            ["rock"] = "un rocher", ["tree"] = "un arbre", ["shrine"] = "un édicule",
            ["temple"] = "un temple", ["ram"] = "un bélier", ["she-wolf"] = "une louve",
            ["twins"] = "les jumeaux", ["cupid"] = "Cupidon", ["bun"] = "un chignon",
            ["winged"] = "ailé", ["wreathed"] = "couronné", ["nimbate"] = "nimbé",
            ["naked"] = "nu", ["nude"] = "nu", ["waved"] = "ondulée", ["fastened"] = "attachée",
            ["two"] = "deux", ["three"] = "trois", ["four"] = "quatre", ["both"] = "les deux",
            ["each"] = "chacun", ["other"] = "autre", ["another"] = "un autre",
            ["small"] = "petit", ["large"] = "grand", ["long"] = "long", ["short"] = "court",
            ["tall"] = "haut", ["transverse"] = "transversale", ["vertical"] = "vertical",
            ["inverted"] = "renversée", ["reversed"] = "renversée", ["round"] = "autour de",
            ["low"] = "bas", ["upright"] = "dressé", ["inner"] = "intérieure",
            ["outer"] = "extérieure", ["rostral"] = "rostrale", ["lighted"] = "allumé",
            ["curule"] = "curule", ["extended"] = "tendue",
            ["above"] = "au-dessus", ["below"] = "en dessous", ["behind"] = "derrière",
            ["before"] = "devant", ["between"] = "entre", ["beside"] = "à côté",
            ["around"] = "autour", ["within"] = "dans", ["beneath"] = "sous",
            ["upon"] = "sur", ["toward"] = "vers", ["towards"] = "vers",
            ["across"] = "en travers de", ["over"] = "au-dessus de", ["top"] = "le sommet",
            ["and"] = "et", ["with"] = "avec", ["of"] = "de", ["on"] = "sur", ["in"] = "dans",
            ["at"] = "à", ["by"] = "par", ["from"] = "de", ["them"] = "eux",
            ["him"] = "lui", ["his"] = "", ["her"] = "", ["its"] = "", ["their"] = "",
            ["a"] = "", ["an"] = "", ["the"] = "",
            ["or"] = "ou", ["to"] = "vers", ["up"] = "",
            ["sometimes"] = "parfois", ["usually"] = "généralement",
            ["varying"] = "variables",
            ["central"] = "central", ["double"] = "double", ["decorated"] = "décoré",
            ["ornamented"] = "orné", ["stylized"] = "stylisé", ["geometric"] = "géométrique",
            ["laureate"] = "lauré", ["radiate"] = "radié", ["draped"] = "drapé",
            ["cuirassed"] = "cuirassé", ["diademed"] = "diadémé", ["bare"] = "nu",
            ["helmeted"] = "casqué", ["veiled"] = "voilé", ["bearded"] = "barbu",
            ["turreted"] = "tourelé", ["horned"] = "cornu",
            ["pearl-diademed"] = "coiffé du diadème perlé",
            ["rosette-diademed"] = "coiffé du diadème à rosettes",
            ["bare-headed"] = "tête nue", ["bareheaded"] = "tête nue", ["bare-head"] = "tête nue",
            ["pearl"] = "perle",
            ["chi-rho"] = "chrisme", ["cross"] = "une croix",
            ["camp"] = "camp", ["victory"] = "une Victoire", ["victories"] = "Victoires",
            ["german"] = "germain", ["syrian"] = "syrien", ["priestly"] = "sacerdotal",
            ["younger"] = "la Jeune", ["elder"] = "l'Ancien", ["mantle"] = "un manteau",
            ["held"] = "tenu", ["receiving"] = "recevant", ["surmounted"] = "surmonté",
            ["supporting"] = "soutenant", ["clasping"] = "serrant", ["clasped"] = "jointes",
            ["crested"] = "à cimier", ["diagonally"] = "en diagonale",
            ["horseman"] = "un cavalier", ["trampling"] = "piétinant", ["enemy"] = "un ennemi",
            ["against"] = "contre", ["only"] = "seulement", ["partly"] = "partiellement",
            ["seen"] = "vu", ["knot"] = "un nœud", ["corn"] = "blé", ["crossed"] = "croisées",
            ["surrounding"] = "entourant", ["legend"] = "légende", ["jugate"] = "accolés",
            ["centaur"] = "un centaure", ["place"] = "placer", ["imperial"] = "impérial",
            ["nape"] = "la nuque", ["oak"] = "chêne", ["captive"] = "un captif",
            ["captives"] = "des captifs", ["attributes"] = "les attributs", ["attribute"] = "un attribut",
            ["reins"] = "les rênes", ["wounded"] = "blessé", ["triumphator"] = "le triomphateur",
            ["male"] = "masculin", ["female"] = "féminine", ["desultor"] = "un desultor",
            ["staff"] = "un bâton", ["holds"] = "tient", ["places"] = "pose", ["has"] = "a",
            ["alight"] = "se poser", ["decempeda"] = "une décempède", ["wolf's"] = "du loup",
            ["beardless"] = "imberbe", ["youthful"] = "juvénile", ["eagle-tipped"] = "surmonté d'un aigle",
            ["oak-wreathed"] = "couronné de chêne", ["under"] = "sous",
            ["head-dress"] = "une coiffe", ["headdress"] = "une coiffe",
            ["palm-branch"] = "une palme", ["laurel-branch"] = "un rameau de laurier",
            ["palm-tree"] = "un palmier",
            ["camp-gate"] = "une porte de camp", ["corn-ear"] = "un épi de blé",
            ["corn-ears"] = "des épis de blé",
            ["bow-case"] = "un étui à arc", ["necklace"] = "un collier", ["elaborate"] = "élaborée",
            ["quiver"] = "un carquois", ["tiara"] = "une tiare", ["dove"] = "une colombe",
            ["dots"] = "des globules", ["pellets"] = "des globules",
            ["pellet"] = "un globule", ["spirals"] = "des spirales", ["spiral"] = "une spirale",
            ["tier"] = "registre",
            ["side"] = "côté", ["sides"] = "côtés", ["bottom"] = "inférieur",
            ["togate"] = "en toge", ["cloak"] = "une cape",
            ["one"] = "un", ["for"] = "pour", ["except"] = "sauf", ["elbow"] = "le coude",
            ["is"] = "est", ["are"] = "sont", ["pointing"] = "pointant", ["baton"] = "un bâton",
            ["hands"] = "les mains", ["which"] = "qui", ["arms"] = "les bras",
            ["simpulum"] = "un simpulum", ["anchor"] = "une ancre", ["extending"] = "tendant",
            ["phoenix"] = "un phénix", ["lituus"] = "un lituus", ["garlanded"] = "orné de guirlandes",
            ["emperors"] = "les empereurs", ["placing"] = "plaçant", ["together"] = "ensemble",
            ["supported"] = "soutenu", ["carrying"] = "portant", ["spearing"] = "transperçant",
            ["skirt"] = "une jupe", ["elaborately"] = "richement", ["wand"] = "une baguette",
            ["shoulders"] = "les épaules", ["plait"] = "une tresse", ["plaited"] = "tressée",
            ["divus"] = "divin", ["gothicus"] = "le Gothique", ["parazonium"] = "un parazonium",
            ["band"] = "un bandeau", ["pearls"] = "des perles", ["waived"] = "ondulée",
            ["circlet"] = "un diadème", ["curls"] = "des boucles", ["curl"] = "une boucle",
            ["nearly"] = "presque", ["lines"] = "lignes", ["line"] = "ligne", ["cheek"] = "la joue",
            ["tucked"] = "rentré", ["knotted"] = "noué", ["waves"] = "des ondulations",
            ["wave"] = "une ondulation", ["queue"] = "une queue", ["fillet"] = "un bandeau",
            ["stephane"] = "un stéphané", ["locks"] = "des mèches", ["lock"] = "une mèche",
            ["wings"] = "des ailes", ["wing"] = "une aile", ["ringlets"] = "des anglaises",
            ["down"] = "vers le bas", ["cornucopias"] = "des cornes d'abondance",
            ["thyrsus"] = "un thyrse", ["trident"] = "un trident", ["hippocamp"] = "un hippocampe",
            ["stern"] = "une poupe", ["oar"] = "une rame", ["kalathos"] = "un kalathos",
            ["peacock"] = "un paon", ["apple"] = "une pomme", ["abacus"] = "un abaque",
            ["outspread"] = "déployées", ["ensign"] = "une enseigne", ["purse"] = "une bourse",
            ["mappa"] = "une mappa", ["galley"] = "une galère", ["dolphin"] = "un dauphin",
            ["palladium"] = "un palladium", ["lion's"] = "du lion", ["skin"] = "une peau",
            ["sloped"] = "incliné", ["sprinkler"] = "un aspersoir", ["god"] = "un dieu",
            ["base"] = "une base", ["fallen"] = "à terre", ["steering"] = "dirigeant",
            ["earrings"] = "des boucles d'oreilles", ["aegis"] = "l'égide", ["flanked"] = "flanqué",
            ["drawing"] = "tirant", ["turning"] = "tournant", ["scetpre"] = "un sceptre",
            ["without"] = "sans", ["spread"] = "déployé", ["triumphal"] = "triomphal",
            ["hexastyle"] = "hexastyle", ["tetrastyle"] = "tétrastyle", ["statue"] = "une statue",
            ["cippus"] = "un cippe", ["forehead"] = "le front", ["temples"] = "des temples",
            ["wreaths"] = "des couronnes",
        };

    /// <summary>
    /// Expands "l." to "à gauche" only where it stands alone: after whitespace, a comma, a
    /// semicolon or "(", and before whitespace, a comma, a semicolon, "." or ")". Both sides are
    /// lookarounds, so the neighbouring characters stay, and "(l.)" becomes "(à gauche)". The match
    /// is case-sensitive, so "L." is left alone.
    /// </summary>
    static readonly Regex OrientLeft =
        new(@"(?<=[\s,;(])l\.(?=[\s,;.)])", RegexOptions.Compiled);
    /// <summary>
    /// Same rule for "r." → "à droite". A letter just before it, as in "Mar.", fails the
    /// lookbehind, so that word is untouched.
    /// </summary>
    static readonly Regex OrientRight =
        new(@"(?<=[\s,;(])r\.(?=[\s,;.)])", RegexOptions.Compiled);

    /// <summary>
    /// Collapses two adjacent French articles to the first, so "la une couronne" becomes "la
    /// couronne". Many phrase and glossary outputs begin with an article, so two of them can end up
    /// side by side.
    /// </summary>
    static readonly Regex DupArticle = new(
        @"\b(un|une|des|le|la|les)\s+(un|une|des|le|la|les)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Handles article, size adjective, article by keeping the first article and the adjective and
    /// dropping the second article, so "une petite une lance" becomes "une petite lance". The
    /// optional e and s in each alternative accept masculine, feminine and plural forms.
    /// </summary>
    static readonly Regex DupArticleAroundAdj =
        new(@"\b(un|une|des|le|la|les)\s+(longue?s?|petite?s?|grande?s?|courte?s?|grosse?s?|haute?s?|belle?s?|vieille?s?|jeune?s?)\s+(un|une|des)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// A number word followed by an article keeps only the number. "tenant deux des enseignes"
    /// (from "holding two standards") becomes "tenant deux enseignes", and "les deux les mains"
    /// (from "both hands") becomes "les deux mains".
    /// </summary>
    static readonly Regex NumArticle = new(
        @"\b(deux|trois|quatre|cinq|six|sept|huit|neuf|dix)\s+(un|une|des|le|la|les)\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Elides "de" before a vowel or h, so "de Hadrien" becomes "d'Hadrien". It matches only a
    /// lowercase "de" followed by exactly one space, which is why it runs after the whitespace
    /// clean-up and before the first letter is capitalised.
    /// </summary>
    static readonly Regex Elision = new(
        @"\bde ([aeiouàâäéèêëîïôöûühAEIOUÀÂÉÈÊH])",
        RegexOptions.Compiled);

    /// <summary>Forme française reconnue d'une autorité ; l'entrée telle quelle
    /// si elle est inconnue ou vide.</summary>
    public static string? Authority(string? en)
    {
        // Null, empty or whitespace-only input is returned as given, so null stays null and "  "
        // stays "  ".
        if (string.IsNullOrWhiteSpace(en))
        {
            return en;
        }

        // The lookup uses the trimmed name and ignores case, so " hadrian " gives "Hadrien". An
        // unknown name comes back untrimmed, exactly as it was passed.
        return Authorities.TryGetValue(en.Trim(), out var fr) ? fr : en;
    }

    /// <summary>Traduit une description RIC anglaise en français. Mots et
    /// expressions reconnus sont traduits, le reste conservé tel quel.</summary>
    public static string? TranslateDescription(string? en)
    {
        // Unlike Authority, blank input yields null, and ComposeFace reads that null as "no
        // description".
        if (string.IsNullOrWhiteSpace(en))
        {
            return null;
        }

        // 1) Locutions (clés triées décroissant de longueur).
        var s = OrientLeft.Replace($" {en.Trim()} ", "à gauche");
        // The input was trimmed and padded with one space on each side, so an "l." or "r." at the
        // very start or end still has the whitespace the lookbehind needs. The padding is
        // collapsed and trimmed during clean-up. Orientation runs before the phrase table, so
        // "seated r." reaches the phrases as "seated à droite", and the glossary later turns
        // "seated" into "assis".
        s = OrientRight.Replace(s, "à droite");
        // Each phrase is a separate whole-word, case-insensitive replacement over the entire
        // string. Every later, shorter phrase therefore sees the French that the longer ones have
        // already written.
        foreach (var (phrase, fr) in PhrasesSorted)
        {
            // fr.Replace("$", "$$") makes any dollar sign in the French text literal. Otherwise
            // Regex.Replace would read "$1" or "$&" in a replacement string as a substitution.
            s = Regex.Replace(s, $@"(?i)\b{Regex.Escape(phrase)}\b", fr.Replace("$", "$$"));
        }

        // 2) « X head » / « X bust » avec épithètes : les adjectifs numismatiques
        // s'accordent sur le nom en français (« tête voilée », « buste drapé »).
        s = LeadHeadRegex.Replace(s, me =>
        {
            // Picks the French noun and with it the gender: "head" gives the feminine "tête" and
            // "bust" the masculine "buste". So "veiled head" yields "tête voilée" but "veiled
            // bust" yields "buste voilé".
            var noun = string.Equals(me.Groups["noun"].Value, "head", StringComparison.OrdinalIgnoreCase)
                ? "tête" : "buste";
            var fem = noun is "tête";
            // Each adjective found in the matched run is looked up again in Adjectives. That
            // dictionary ignores case, so "Laureate" at the start of a sentence still finds its
            // entry.
            var adjs = AdjFinder.Matches(me.Groups["adjs"].Value)
                .Select(a =>
                {
                    // AdjFinder matches only strings built from Adjectives keys, so this indexer
                    // lookup has an entry for each match.
                    var (fm, ms) = Adjectives[a.Value];
                    return fem ? fm : ms;
                });
            // An "of" after the noun is consumed with it and becomes " de". So "laureate bust of
            // Hadrian" ends as "Buste lauré d'Hadrien" once the authority pass, elision and
            // capitalisation have run.
            var of = me.Groups["of"].Success ? " de" : "";
            // Adjectives go after the noun, joined by commas whatever separated them in English,
            // so "laureate and draped bust" becomes "buste lauré, drapé".
            var adjRun = string.Join(", ", adjs);
            return noun + (adjRun.Length > 0 ? " " + adjRun : "") + of;
        });

        // 3) Noms propres et divinités (longueur décroissante : « Claudius II
        // Gothicus » avant « Claudius II »).
        foreach (var (en_, fr) in
            Authorities.OrderByDescending(p => p.Key.Length).ToArray())
        {
            // Authority names are replaced whole-word and case-insensitively, longest key first,
            // before the deity and word passes. Because this runs after the head/bust pass, a name
            // that followed "head of" or "bust of" is already preceded by "de" and ready for
            // elision.
            s = Regex.Replace(s, $@"(?i)\b{Regex.Escape(en_)}\b", fr.Replace("$", "$$"));
        }

        // Deity keys are also taken longest first. Unlike the authority pass, this one is
        // case-sensitive: a capitalised "Victory" becomes "la Victoire" here, while a lowercase
        // "victory" is left for the glossary, which gives "une Victoire". Any token still unknown
        // after the glossary pass is kept as it is.
        foreach (var (en_, fr) in
            Deities.OrderByDescending(p => p.Key.Length).ToArray())
        {
            // "emperor" and "empress" appear both here and in Words. Because this pass runs first,
            // the Deities form is the one produced. The match keeps case, so a French word made by
            // an earlier pass ("posé sur le sol") is not taken for a god's name.
            s = Regex.Replace(s, $@"\b{Regex.Escape(en_)}\b", fr.Replace("$", "$$"));
        }

        // 4) Mots restants, mot à mot.
        s = WordRegex.Replace(s, m => Words.TryGetValue(m.Value, out var fr) ? fr : m.Value);

        // 5) Nettoyage : articles doublés, espaces, ponctuation, élision.
        s = DupArticle.Replace(s, "$1");
        // The size-adjective case needs its own rule because DupArticle only joins articles that
        // are directly next to each other.
        s = DupArticleAroundAdj.Replace(s, "$1 $2");
        // The glossary gives numbers as bare words ("two" → "deux") while plural nouns carry their
        // own article, so the two meet here.
        s = NumArticle.Replace(s, "$1");
        // Collapses runs of whitespace. These include the gaps left where glossary words such as
        // "the", "a" or "his" map to an empty string, and the padding added at the start. This
        // must come before Elision, which expects exactly one space after "de".
        s = Regex.Replace(s, @"\s{2,}", " ");
        // Removes whitespace before a comma, full stop, semicolon or colon, as in "à gauche ,
        // tenant" → "à gauche, tenant".
        s = Regex.Replace(s, @"\s+([,.;:])", "$1");
        // Drops spaces just inside an opening parenthesis.
        s = Regex.Replace(s, @"\(\s+", "(");
        // Drops spaces just before a closing parenthesis.
        s = Regex.Replace(s, @"\s+\)", ")");
        // Two or more commas, with any spacing between them, become a single ", ". Such runs
        // appear when a word between commas translates to nothing: ", the," gives ",," after the
        // steps above, then ", ".
        s = Regex.Replace(s, @"(,\s*){2,}", ", ");
        // Repeated full stops become one. The result is then trimmed of spaces, then of leading
        // and trailing commas, then of spaces again, so ", tenant une palme," ends as "tenant une
        // palme".
        s = Regex.Replace(s, @"\.{2,}", ".").Trim().Trim(',').Trim();
        s = Elision.Replace(s, "d'$1");

        // Only the first character is upper-cased; the rest of the string keeps its case.
        if (s.Length > 0)
        {
            s = char.ToUpperInvariant(s[0]) + s[1..];
        }

        // The result can be an empty string rather than null when every word maps to nothing; for
        // example, an input of just "the" returns "".
        return s;
    }

    /// <summary>Compose la description d'un type à partir des champs français —
    /// jamais raw_text (liens/balises bruts RIC).</summary>
    public static string Compose(
        string? authorityEn, string? denomination, string? material, string? mint,
        int? dateFrom, int? dateTo,
        string? obvLegend, string? obvDesc,
        string? revLegend, string? revDesc)
    {
        // One builder holds the whole text: a first sentence about the coin, then up to two face
        // paragraphs, each preceded by a blank line.
        var sb = new StringBuilder();

        // Paragraphe 1 — dénomination, métal, autorité, atelier, période.
        var authority = Authority(authorityEn);
        // A blank denomination falls back to the generic "Monnaie", so the sentence always has a
        // subject.
        sb.Append(string.IsNullOrWhiteSpace(denomination) ? "Monnaie" : denomination);
        // The metal is only lowercased, not looked up, so it appears in whatever language the
        // caller passed it in.
        if (!string.IsNullOrWhiteSpace(material))
            sb.Append(" en ").Append(material.ToLowerInvariant());
        // Authority maps known names to French and passes unknown ones through unchanged. A null
        // or blank authority leaves out the " de …" clause. No elision is applied here, so
        // "Hadrian" gives "de Hadrien".
        if (!string.IsNullOrWhiteSpace(authority))
            sb.Append(" de ").Append(authority);
        if (!string.IsNullOrWhiteSpace(mint))
        {
            // A mint whose name starts with "Gaul", in any case, is treated as a region and
            // introduced with "frappé en". Any other mint gets "frappé à", as for a city.
            var region = mint.StartsWith("Gaul", StringComparison.OrdinalIgnoreCase);
            sb.Append(region ? ", frappé en " : ", frappé à ").Append(mint);
        }
        // FormatPeriod returns null when both dates are missing, and the period is then left out.
        var period = FormatPeriod(dateFrom, dateTo);
        if (period is not null) sb.Append(' ').Append(period);
        // Ends the first paragraph with a full stop unless it already ends in one. Periods end in
        // "J.-C.", so no second dot is added after a date. Example: "Denarius", "Silver",
        // "Hadrian", "Rome", 117 and 138 give "Denarius en silver de Hadrien, frappé à Rome entre
        // 117 et 138 apr. J.-C.".
        if (sb.Length > 0 && sb[^1] != '.') sb.Append('.');

        // Paragraphe 2 — avers / revers (omis s'il ne reste rien).
        var para2 = ComposeFace("Avers", obvLegend, obvDesc);
        // The obverse is composed before the reverse. Either one is null when it has neither a
        // legend nor a description, and is then omitted along with its blank line.
        var para3 = ComposeFace("Revers", revLegend, revDesc);
        if (para2 is not null) sb.Append("\n\n").Append(para2);
        if (para3 is not null) sb.Append("\n\n").Append(para3);
        return sb.ToString();
    }

    /// <summary>
    /// Builds one face paragraph: the label, " : ", the legend in French quotation marks, then the
    /// translated description, ending with terminal punctuation.
    /// </summary>
    static string? ComposeFace(string label, string? legend, string? desc)
    {
        // Translating first matters because a null result, from blank input, decides together with
        // the legend whether the face appears at all.
        var d = TranslateDescription(desc);
        var hasLegend = !string.IsNullOrWhiteSpace(legend);
        // The face is dropped only when both parts are missing; a legend alone or a description
        // alone is enough to keep it.
        if (!hasLegend && d is null) return null;
        var t = new StringBuilder(label).Append(" : ");
        // The legend is trimmed but otherwise kept verbatim and untranslated between « and ».
        if (hasLegend) t.Append("« ").Append(legend!.Trim()).Append(" »");
        if (d is not null)
        {
            // A full stop separates the legend from the description. Legend "IMP CAES" with
            // description "Laureate head right" gives "Avers : « IMP CAES ». Tête laurée à
            // droite.".
            if (hasLegend) t.Append(". ");
            t.Append(d);
        }
        var end = t[^1];
        // Adds a final full stop unless the text already ends in '.', '!' or '?'. A legend-only
        // face ends with "»" and so gets "." appended.
        if (end is not ('.' or '!' or '?')) t.Append('.');
        return t.ToString();
    }

    /// <summary>Date par période. Convention : une année négative (-20) signifie
    /// av. J.-C.</summary>
    static string? FormatPeriod(int? from, int? to)
    {
        // Formats one year with its era. Non-negative years, including 0, get "apr. J.-C."; a
        // negative year is shown as its absolute value with "av. J.-C.", so -44 gives "44 av.
        // J.-C.".
        static string Y(int y) => y >= 0 ? $"{y} apr. J.-C." : $"{-y} av. J.-C.";
        // With no date at all, null is returned, and Compose then writes no period.
        if (from is null && to is null) return null;
        if (from is not null && to is not null)
        {
            // When both years lie in the same era, the start year is written bare and only the end
            // year carries the era: -27 and -20 give "entre 27 et 20 av. J.-C.". Across eras both
            // years carry it: -44 and 14 give "entre 44 av. J.-C. et 14 apr. J.-C.".
            var start = (from < 0) == (to < 0) ? $"{(from < 0 ? -from : from)}" : Y(from.Value);
            // Equal years collapse to a single date, so 117 and 117 give "en 117 apr. J.-C.".
            return from == to ? $"en {Y(from.Value)}" : $"entre {start} et {Y(to.Value)}";
        }
        // With only one bound known, that year is given as approximate, whichever bound it is:
        // from 306 alone gives "vers 306 apr. J.-C.".
        return "vers " + Y(from ?? to!.Value);
    }
}
