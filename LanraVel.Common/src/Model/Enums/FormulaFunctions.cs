/*
 * Lists the functions a formula can name, each with a fixed integer code from 0 to 97, grouped by
 * comments into mathematical, map, list and special functions. Every member except Unknown carries
 * a FormulaDescription attribute. Its first string is a help text, mostly German, broken into
 * lines with \n. An optional second string is a call template with numbered placeholders {0}, {1}
 * and so on, arguments separated by semicolons and square brackets around optional parts. Many
 * members carry only an empty text and no template.
 */
using LanraVel.Common.Model.Attributes;
using System;

namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// The codes are written out explicitly, so adding or reordering members leaves every other
    /// member's integer value unchanged; a new member must take the next free number, 98.
    /// </summary>
    public enum FormulaFunctions
    {
        /// <summary>
        /// Zero is the value of a field of this type that was never assigned, so it serves as the
        /// no-function case and has no description.
        /// </summary>
        Unknown = 0,

        //mathematical
        [FormulaDescription("Absoluter Wert\n  {0} Wert 0 ([D] oder [F] oder Formel)", "ABS({0})")]
        ABS = 1,

        /// <summary>
        /// The help text allows up to ten operands, {0} to {9}, each a [D] value, an [F] value or a
        /// nested formula, and sums them: for 1, 2 and 3 the result is 6.
        /// </summary>
        [FormulaDescription("Addiere  Werte. {0} + {1} + ... + {9}\n  {0} Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n  ...\n  {9} Wert 0([D] oder[F] oder Formel)", "ADD({0};{1};...;{9})")]
        ADD = 2,

        /// <summary>
        /// Same ten-operand shape as ADD, but the operands are multiplied: for 2, 3 and 4 the help
        /// text's {0} x {1} x {2} gives 24.
        /// </summary>
        [FormulaDescription("Multipliziere Werte. {0} x {1} x .. x {9}\n  {0} Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n  ...\n  {9} Wert 0([D] oder[F] oder Formel)", "MUL({0};{1};...;{9})")]
        MUL = 3,

        /// <summary>
        /// Takes exactly two operands, dividend {0} and divisor {1}: for 9 and 3 the result is 3.
        /// </summary>
        [FormulaDescription("Dividiere zwei Wert. {0} / {1}\n  {0} Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n \nException: Wenn { 1} = 0 ist dann ??", "DIV({0};{1})")]
        DIV = 4,

        /// <summary>
        /// The help text subtracts each later operand from {0}: for 10, 3 and 2 it reads 10 - 3 - 2
        /// = 5.
        /// </summary>
        [FormulaDescription("Subtraire Werte. {0} - {1} - ... - {9}\n  {0} Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n  ...\n  {9} Wert 0([D] oder[F] oder Formel)", "SUB({0};{1})")]
        SUB = 5,

        /// <summary>
        /// Returns the largest of up to ten operands: for 4, 9 and 2 that is 9.
        /// </summary>
        [FormulaDescription("Maximalen Wert von {0} - {1} - ... - {9} ermitteln\n  {0}  Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n  ...\n  {9} Wert 0([D] oder[F] oder Formel)", "MAX({0};{1};...;{9})")]
        MAX = 6,

        /// <summary>
        /// Returns the smallest of up to ten operands: for 4, 9 and 2 that is 2.
        /// </summary>
        [FormulaDescription("Minimalen Wert von {0} - {1} - ... - {9} ermitteln\n  {0}  Wert 0 ([D] oder [F] oder Formel)\n  {1} Wert 0([D] oder[F] oder Formel)\n  ...\n  {9} Wert 0([D] oder[F] oder Formel)", "MIN({0};{1};...;{9})")]
        MIN = 7,

        /// <summary>
        /// Per its help text, the decimals are dropped and the whole part is rounded up, so 4.5
        /// becomes 5.
        /// </summary>
        [FormulaDescription("Dezimalstelle entfernen und Vorkommastelle aufrunden\n  {0} Wert 0 ([D] oder [F] oder Formel)\nBeispiel:\n  Wert 4.5 -> Resultat 5  (Floor + 1)", "CEILING({0})")]
        CEILING = 8,

        /// <summary>
        /// Per its help text, the decimals are dropped, so 4.5 becomes 4.
        /// </summary>
        [FormulaDescription("Dezimalstelle entfernen\n  {0} Wert 0 ([D] oder [F] oder Formel)\nBeispiel:\n  Wert 4.5 -> Resultat 4", "FLOOR({0})")]
        FLOOR = 9,

        /// <summary>
        /// The arguments come in the order MAX {0}, MIN {1}, value {2}, and the value is held
        /// between the two bounds. For max 10 and min 0, a value of 12 gives 10, -3 gives 0 and 5
        /// gives 5.
        /// </summary>
        [FormulaDescription("Gebe der Wert {2} zurück wenn\n{2} <= {1} und { 2} >={ 0}\nGebe der Wert {1} zurück wenn\n{2} < { 1} ist\nGebe der Wert {0} zurück wenn\n{2} > { 1} ist\n {0} Wert 0 ([D] oder[F] oder Formel) MAX\n {1} Wert 0 ([D] oder[F] oder Formel) MIN\n {2} Wert 0 ([D] oder [F] oder Formel) Wert", "LIMIT_MAX_MIN({0};{1};{2})")]
        LIMIT_MAX_MIN = 10,


        //MAP
        [FormulaDescription("")]
        GET_POSITION = 11,

        /// <summary>
        /// With one [F] argument the help text returns only the X or only the Y coordinate in LV03.
        /// With no argument it returns a string in the form X, Y.
        /// </summary>
        [FormulaDescription("Gibt die Koordinaten im LV03 Format zurück\nGET_LV03_POSITION({0})\n  {0} [F] X oder Y Koordinate\n\nGET_LV03_POSITION\n  Keine Parameter: Rückgabe eines String im\n  Format X, Y", "GET_LV03_POSITION([{0}])")]
        GET_LV03_POSITION = 12,

        /// <summary>
        /// Same shape as GET_LV03_POSITION, but the coordinates are in LV95.
        /// </summary>
        [FormulaDescription("Gibt die Koordinaten im LV95 Format zurück\nGET_LV95_POSITION({0})\n  {0} [F] X oder Y Koordinate\n\nGET_LV95_POSITION\n  Keine Parameter: Rückgabe eines String im\n  Format X, Y", "GET_LV95_POSITION({0})")]
        GET_LV95_POSITION = 13,

        /// <summary>
        /// Takes two [F] reference points, {0} and {1}, and returns the distance between them.
        /// </summary>
        [FormulaDescription("Gibt die Distanz zwischen zwei Bezungspunkte\n  {0} [F] 1. Bezugspunkt\n  {1} [F] 2.Bezugspunkt", "BP_DISTANCE({0};{1})")]
        BP_DISTANCE = 14,

        /// <summary>
        /// Has a help text but no call template; it returns the height above sea level at
        /// coordinates X, Y.
        /// </summary>
        [FormulaDescription("Gibt and den Koordinaten X,Y die Höhe über dem\nMeer zurück")]
        GET_ELEVATION = 15,

        /// <summary>
        /// Same shape as GET_LV03_POSITION, but the coordinates are in Lambert 93.
        /// </summary>
        [FormulaDescription("Gibt die Koordinaten im Lambert 93 Format zurück\nGET_LAMB93_POSITION({0})\n  {0} [F] X oder Y Koordinate\n\nGET_LAMB93_POSITION\n  Keine Parameter: Rückgabe eines String im\n  Format X, Y", "GET_LAMB93_POSITION([{0}])")]
        GET_LAMB93_POSITION = 16,

        //ListElements
        //Get
        [FormulaDescription("Lese aus einem ListItem den Listetext aus.\n {0} [D] Wert aus einem Feld(muss vom Typ adList sein)", "GET_LIST_ITEM_TEXT({0})")]
        GET_LIST_ITEM_TEXT = 17,

        /// <summary>
        /// The second argument is the literal word Index, not a placeholder. A list item's
        /// definition can hold a list of values, and Index picks which of them is read from the
        /// adList field {0}.
        /// </summary>
        [FormulaDescription("Lese aus einem ListItem den Wert(Index) aus.\n {0} [D] Wert aus einem Feld(muss vom Typ adList sein)\nIndex Die ListItem Definition kann eine Wert-Liste\n  enthalten.Index bestimmt welcher Wert\n  gemeint ist", "GET_LIST_ITEM_VALUE({0};Index)")]
        GET_LIST_ITEM_VALUE = 18,

        /// <summary>
        /// Searches list field {0} for the item whose code equals {1}, then returns that item's
        /// value at position {2}; both {1} and {2} may come from [D] or [F].
        /// </summary>
        [FormulaDescription("Suche aus einer Liste den Item welcher dem Code\nentspricht und gebe den Wert(Index) zurück.\n {0}  Listenfeld\n {1}  Code aus[D] oder [F]\n {2}  Index für den Listitem-Wert aus [D] oder[F]", "GET_LIST_ITEM_VALUE_BY_CODE_AND_INDEX({0};{1};{2})")]
        GET_LIST_ITEM_VALUE_BY_CODE_AND_INDEX = 19,

        /// <summary>
        /// Per its help text, it sets the list in field {0} to the entry whose value at Index
        /// matches; Index may be a constant or a field. Code that names this member gets an
        /// obsolete warning pointing to the V2 member.
        /// </summary>
        [FormulaDescription("Suche aus einer Liste den Eintrag für welchen\nder Wert mit dem ListItem - Wert(Index) übereinstimmt,\nund belege die Liste mit dem gefunden Eintrag\n {0} [D] Wert aus einem Feld(muss vom Typ adList sein)\nIndex  Die ListItem Definition kann eine Wert-Liste\n enthalten.Index bestimmt welcher Wert\n gemeint ist, Index kann eine Konstante oder ein\n Feld sein")]
        [Obsolete("Use V2")]
        SET_LIST_ITEM_BY_VALUE = 20,

        /// <summary>
        /// Replacement for SET_LIST_ITEM_BY_VALUE, with a call template of the same ({0};Index)
        /// shape but an empty help text.
        /// </summary>
        [FormulaDescription("", "SET_LIST_ITEM_BY_VALUE_V2({0};Index)")]
        SET_LIST_ITEM_BY_VALUE_V2 = 21,

        [FormulaDescription("")]
        SET_LIST_ITEM_BY_CODE = 22,

        //Special Functions
        [FormulaDescription("")]
        SET_PDF = 23,
        /// <summary>
        /// Shows or hides a field. Conditions come as triples of list {n}, Indexn and Valuen,
        /// joined by OR, so one matching triple is enough.
        /// </summary>
        [FormulaDescription("Feld Ein- Ausblenden je nach Resultat der Funktion, es können n Bedingunden welche mit OR Verknüpft sind erstellt werden\n {0} [D] Liste über welche der Wert gesucht wird\nIndex  Die ListItem Definition kann eine Wert-Liste\n enthalten.Index bes", "IS_VISIBLE_BY_VALUE({0};Index0;Value0;...[{n};Indexn;Valuen])")]
        IS_VISIBLE_BY_VALUE = 24,

        /// <summary>
        /// Same triples as IS_VISIBLE_BY_VALUE, but joined by AND, so every triple must match;
        /// Value is a text or number constant.
        /// </summary>
        [FormulaDescription("Feld Ein- Ausblenden je nach Resultat der Funktion, es können n Bedingunden welche mit AND Verknüpft sind erstellt werden\n {0} [D] Liste über welche der Wert gesucht wird\nIndex  Die ListItem Definition kann eine Wert-Liste\n enthalten.Index bestimmt welcher Wert\n gemeint ist\nValue  Vergleichswert(Text, Zahl asl Konstante)", "IS_VISIBLE_BY_VALUE_AND({0};Index0;Value0;...[{n};Indexn;Valuen])")]
        IS_VISIBLE_BY_VALUE_AND = 25,

        /// <summary>
        /// Arguments come in pairs: a field of type adList, radio button or checkbox, then a
        /// list-entry GUID or true/false. There are at most five pairs, {0};{1} to {8};{9}, and the
        /// field becomes visible if any pair matches.
        /// </summary>
        [FormulaDescription("Prüfe ob aus dem Feld von Typ adList ein\nbestimmter Eintrag ausgewählt wurde oder ob eine CheckBox auf True ist.Wenn Ja setzte das Feld auf Visible ansonsten auf Invisible\n {0} [D] Wert aus einem Feld(muss vom Typ\n  adList sein) oder Radiobutton/Checkbox\n {1} [F] GUID eines Listeneintrags (aus der \n Liste von {0} oder true / false wenn\n Radiobutton oder Checkbox\nOder\n {2} [D] Wert aus einem Feld (muss vom Typ\n adList sein) oder Radiobutton/Checkbox\n {3} [F] GUID eines Listeneintrags (aus der\n Liste von {2} oder true / false wenn\n Radiobutton oder Checkbox\nOder\n...", "IS_VISIBLE({0};{1}[;{2};{3}] .. [;{8};{9}])")]
        IS_VISIBLE = 26,

        /// <summary>
        /// Same pairs as IS_VISIBLE, but joined by Und (and), so the field is visible only when
        /// every pair matches.
        /// </summary>
        [FormulaDescription("Prüfe ob aus dem Feld von Typ adList ein\nbestimmter Eintrag ausgewählt wurde oder ob eine CheckBox auf True ist.Wenn Ja setzte das Feld auf Visible ansonsten auf Invisible\n {0} [D] Wert aus einem Feld(muss vom Typ\n  adList sein) oder Radiobutton/Checkbox\n {1} [F] GUID eines Listeneintrags (aus der \n Liste von {0} oder true / false wenn\n Radiobutton oder Checkbox\nUnd\n {2} [D] Wert aus einem Feld (muss vom Typ\n adList sein) oder Radiobutton/Checkbox\n {3} [F] GUID eines Listeneintrags (aus der\n Liste von {2} oder true / false wenn\n Radiobutton oder Checkbox\nUnd\n...", "IS_VISIBLE_AND({0};{1}[;{2};{3}] .. [;{8};{9}])")]
        IS_VISIBLE_AND = 27,

        /// <summary>
        /// {0} is the tab's GUID; the following arguments are field/value pairs as in IS_VISIBLE,
        /// and a nested form may also serve as the field.
        /// </summary>
        [FormulaDescription("IS_TAB_VISIBLE({0};[;{1};{2}] .. [;{9};{10}])\n {0} Field 0 tabId(GUID of tab)\n {1} Field 1 Field adList or Checkbox or Radiobutton or NestedForm\n {2} Field 2 GUID of a list element of {0} or\n true/false when radiobutton or checkbox or nestedForm\nOR\n {3} Field 3 Field adList or Checkbox or\n Radiobutton\n {4} Field 4 GUID of a list element of {0} or\n true / false when radiobutton or\n checkbox\nOR\n …", "IS_TAB_VISIBLE({0};{1};{2})")]
        IS_TAB_VISIBLE = 28,

        /// <summary>
        /// Takes only the tab GUID and one nested formula that must yield a boolean, such as OR,
        /// AND, EQUALS or IS_NULL, so the whole condition is built from those members.
        /// </summary>
        [FormulaDescription("IS_TAB_VISIBLE_V2({0};{1})\n {0} Field 0 tabId(GUID of tab)\n {1} Must returns a boolean value (i.e OR(....), AND(...), EQUALS(...), IS_NULL(...), ...)")]
        IS_TAB_VISIBLE_V2 = 29,

        /// <summary>
        /// Tab GUID first, then field/value pairs in the same shape as IS_TAB_VISIBLE; this member
        /// has a help text but no call template.
        /// </summary>
        [FormulaDescription("IS_TAB_VISIBLE_AND({0};[;{1};{2}] .. [;{9};{10}])\n {0} Field 0 tabId(GUID of tab)\n {1} Field 1 Field adList or Checkbox or Radiobutton or NestedForm\n {2} Field 2 GUID of a list element of {0} or\n true/false when radiobutton or checkbox or nestedForm\nOR\n {3} Field 3 Field adList AND Checkbox or\n Radiobutton\n {4} Field 4 GUID of a list element of {0} or\n true / false when radiobutton or\n checkbox\nOR\n …")]
        IS_TAB_VISIBLE_AND = 30,

        [FormulaDescription("")]
        IS_TAB_VISIBLE_BY_VALUE_AND = 31,

        [FormulaDescription("")]
        IS_TAB_VISIBLE_BY_VALUE = 32,

        /// <summary>
        /// Uses the same field/GUID pairs as IS_VISIBLE_AND and checks whether the given list
        /// entries are selected.
        /// </summary>
        [FormulaDescription("Prüfe ob aus dem Feld von Typ adList ein \nbestimmter Eintrag ausgewählt wurde. Wenn Ja setzte das Feld auf Visible ansonsten auf Invisible\n {0} [D] Wert aus einem Feld(muss vom Typ\n adList sein) oder Radiobutton/Checkbox\n {1} [F] GUID eines Listeneintrags (aus der \n Liste von {0} oder true / false wenn\n Radiobutton oder Checkbox\nUnd\n {2} [D] Wert aus einem Feld (muss vom Typ\n adList sein) oder Radiobutton/Checkbox\n {3} [F] GUID eines Listeneintrags (aus der \n Liste von {2} oder true / false wenn\n Radiobutton oder Checkbox\nUnd\n...", "IS_SELECTED({0};{1}[;{2};{3}] .. [;{8};{9}])")]
        IS_SELECTED = 33,

        /// <summary>
        /// Unlike CONCAT, the first argument {0} is the target field that receives the joined text,
        /// and the separator moves to {1}; the help text says a button triggers it.
        /// </summary>
        [FormulaDescription("Zusammensetzen von Felder / Konstanten.\nACHTUNG: Funktion wird über ein Button ausgelöst.\n {0} Ziel Feld\n {1} Trenntext\n {2} Feld - Id oder Konstante\n ...\n {n} Feld - Id oder Konstante\n\nTrenntext Sonderzeichen:\n Konstante für Zeilenumbruch", "CONCAT_BTN({0}; .. ;{n})")]
        CONCAT_BTN = 34,

        /// <summary>
        /// {0} is the separator placed between the joined fields or constants {1} to {n}; a special
        /// constant in the separator stands for a line break.
        /// </summary>
        [FormulaDescription("Zusammensetzen von Felder / Konstanten.\n {0} Trenntext\n {1} Feld - Id oder Konstante\n...\n {n} Feld - Id oder Konstante\n\nTrenntext Sonderzeichen:\n Konstante für Zeilenumbruch", "CONCAT({0}; .. ;{n})")]
        CONCAT = 35,

        /// <summary>
        /// Reads the value of the source field {0}.
        /// </summary>
        [FormulaDescription("Lese den Wert aus dem Quel-Feld {0}", "GET_VALUE({0})")]
        GET_VALUE = 36,

        /// <summary>
        /// Replaces the search text {1} in source {0} with {2}: per its example, REPLACE('test123',
        /// 'test', '456') gives '456123'.
        /// </summary>
        [FormulaDescription("Esetze ein Teil-String\n {0} Quel-Feld\n {1} Such - Wert als Feld oder Konstante\n {2} Esatz - Wert als Feld oder Konstante\n Beispiel:\n REPLACE('test123', 'test', '456') => '456123'", "REPLACE({0};{1};{2})")]
        REPLACE = 37,

        [FormulaDescription("")]
        LEFT = 38,

        [FormulaDescription("")]
        RIGHT = 39,

        /// <summary>
        /// {0} is a checkbox or radio-button field, or a formula; the result is {1} when it is true
        /// and {2} when it is false.
        /// </summary>
        [FormulaDescription("{0} Feld Id (CheckBox oder RadioButton) oder Formel\n {1}  Wert bei True\n {2}  Wert bei False", "IF({0};{1};{2})")]
        IF = 40,

        /// <summary>
        /// Compares the mandant id of the observation with the id in {0} and returns True when they
        /// are equal, otherwise False.
        /// </summary>
        [FormulaDescription("Vergleicht die Id des Mandants der Beobachtung\nmit der Id im Wert {0}.\nGibt True zurück wenn gleich ansonsten False", "IS_MANDANT({0})")]
        IS_MANDANT = 41,

        [FormulaDescription("")]
        LCASE = 42,

        [FormulaDescription("")]
        UCASE = 43,

        [FormulaDescription("")]
        GET_ID = 44,

        /// <summary>
        /// Returns the name of an imported object; GET_NUMBER below returns its number.
        /// </summary>
        [FormulaDescription("Gibt den Namen eines importierten Objektes zurück")]
        GET_NAME = 45,

        [FormulaDescription("Gibt die Nummer eines importierten Objektes zurück")]
        GET_NUMBER = 46,

        /// <summary>
        /// Returns the mail of each user, or the name of each user group, that matches the given
        /// role.
        /// </summary>
        [FormulaDescription("Return the user(s) mail/user-group(s) name matching with given role")]
        GET_USER_OR_GROUP_FOR_ROLE = 47,

        [FormulaDescription("")]
        GET_DATETIME = 48,

        [FormulaDescription("")]
        GET_YEAR = 49,

        /// <summary>
        /// Returns the user of the smartphone.
        /// </summary>
        [FormulaDescription("Gibt den User des Smartphones zurück")]
        GET_USER = 50,

        /// <summary>
        /// {0} is the GUID of a field in the parent form; an optional {1} selects the form level.
        /// </summary>
        [FormulaDescription("Gibt den Werte eines Feldes des Parent Formulares zurück\n {0} [F] GUID vom Feld\n[{1}]Optional form level", "GET_VALUE_FROM_PARENT({0})")]
        GET_VALUE_FROM_PARENT = 51,

        [FormulaDescription("")]
        GET_VALUE_FROM_PARENT_FORCE = 52,

        [FormulaDescription("")]
        SET_VALUE_TO_PARENT = 53,

        [FormulaDescription("")]
        GREATER = 54,

        [FormulaDescription("")]
        GREATER_OR_EQUALS = 55,

        [FormulaDescription("")]
        LESS = 56,

        [FormulaDescription("")]
        LESS_OR_EQUALS = 57,

        /// <summary>
        /// Returns TRUE when argument 1 equals argument 2; NOT_EQUALS below returns TRUE when they
        /// differ.
        /// </summary>
        [FormulaDescription("Compare argument 1 with argument 2 and returns TRUE if they are equal")]
        EQUALS = 58,

        [FormulaDescription("Compare argument 1 with argument 2 and returns TRUE if they are NOT equal")]
        NOT_EQUALS = 59,

        /// <summary>
        /// From OR to the last member, every entry carries only an empty help text and no call
        /// template.
        /// </summary>
        [FormulaDescription("")]
        OR = 60,

        [FormulaDescription("")]
        AND = 61,

        [FormulaDescription("")]
        IS_NULL = 62,

        [FormulaDescription("")]
        STARTS_WITH = 63,

        [FormulaDescription("")]
        ENDS_WITH = 64,

        [FormulaDescription("")]
        CONTAINS = 65,
        [FormulaDescription("")]
        EQUALS_TO = 66,
        [FormulaDescription("")]
        NOT_EQUALS_TO = 67,
        [FormulaDescription("")]
        EQUALS_LIST_VALUE = 68,
        [FormulaDescription("")]
        NOT_EQUALS_TO_LIST_VALUE = 69,
        [FormulaDescription("")]
        BOOL_AND = 70,
        [FormulaDescription("")]
        BOOL_OR = 71,
        [FormulaDescription("")]
        MODULES_AND = 72,
        [FormulaDescription("")]
        MODULES_OR = 73,
        [FormulaDescription("")]
        IF_SHOW_FIELD = 74,
        [FormulaDescription("")]
        IF_SHOW_FIELD_VP = 75,
        [FormulaDescription("")]
        IF_HIDE_FIELD = 76,
        [FormulaDescription("")]
        IF_HIDE_FIELD_VP = 77,
        [FormulaDescription("")]
        IF_SHOW_TAB = 78,
        [FormulaDescription("")]
        IF_SHOW_TAB_VP = 79,
        [FormulaDescription("")]
        IF_HIDE_TAB = 80,
        [FormulaDescription("")]
        CLEAN_ON_TAB = 81,
        [FormulaDescription("")]
        RULE_ON_TAB = 82,
        [FormulaDescription("")]
        IS_ACTIVE_ON_TAB = 83,
        [FormulaDescription("")]
        IS_VISIBLE_ON_TAB = 84,
        [FormulaDescription("")]
        SetEnabledTab = 85,
        [FormulaDescription("")]
        SetVisibleTab = 86,
        [FormulaDescription("")]
        SetEnableVisibleTab = 87,
        [FormulaDescription("")]
        GET_GROUP = 88,
        [FormulaDescription("")]
        GET_HERITAGE_ID = 89,
        [FormulaDescription("")]
        GET_OBSERVATION_NAME = 90,
        [FormulaDescription("")]
        GET_OBSERVATION_NUMBER = 91,
        [FormulaDescription("")]
        GET_USER_MAIL = 92,
        [FormulaDescription("")]
        GET_Y_COORDINATE = 93,
        [FormulaDescription("")]
        GetCh1903Coords = 94,
        [FormulaDescription("")]
        GetLambert93Coords = 95,
        [FormulaDescription("")]
        GetLv95Coords = 96,
        /// <summary>
        /// Highest code, 97; it has no trailing comma, so adding a member after it means adding one
        /// here.
        /// </summary>
        [FormulaDescription("")]
        SET_VALUE_FROM_PARENT = 97
    }
}
