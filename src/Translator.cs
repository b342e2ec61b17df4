/*
 * Looks up UI strings by key in the current language. The constructor reads one translations XML
 * file into separate SK, EN and DE dictionaries and starts with EN. LangChange switches the active
 * dictionary and fires onLangChanged, and GetValue and GetKey translate in either direction.
 */
using ExpiCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

internal sealed class Translator
{
    private static Translator _translator = null;
    private static readonly object _padlock = new object();

    private Dictionary<string, string> _actualDict;
    private readonly Dictionary<string, string> _skDict = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _enDict = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _deDict = new Dictionary<string, string>();

    public static Translator Instance
    {
        get
        {
            if (_translator == null)
            {
                lock (_padlock)
                {
                    if (_translator == null)
                    {
                        _translator = new Translator();
                    }
                }
            }
            return _translator;
        }
    }

    /// <summary>
    /// The file is parsed once per language, and each result replaces the empty dictionary from the
    /// field initializer.
    /// </summary>
    private Translator()
    {
        var path = Path.Combine(Expi40StateHolder.Instance._resourcesPath, "translations", "translations.xml");

        _skDict = GetLangDict("SK", path);
        _enDict = GetLangDict("EN", path);
        _deDict = GetLangDict("DE", path);

        _actualDict = _enDict;
    }

    /// <summary>
    /// Each child element of a LANGUAGE_KEYS element gives its ID attribute as the key and the
    /// attribute named by lang as the value, so a missing language attribute gives a null value.
    /// Any failure, such as a missing file or a repeated ID that makes ToDictionary throw, is
    /// logged and yields an empty dictionary.
    /// </summary>
    private Dictionary<string, string> GetLangDict(string lang, string path)
    {
        Dictionary<string, string> langDictionary = new Dictionary<string, string>();
        try
        {
            XDocument document;
            using (var reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                document = XDocument.Load(reader);
            }
            var elements = document.Descendants("LANGUAGE_KEYS");
            var ids = elements.SelectMany(x => x.Elements(), (x, y) => (string)y.Attribute("ID")).ToList();
            var values = elements.SelectMany(x => x.Elements(), (x, y) => (string)y.Attribute(lang)).ToList();
            langDictionary = ids.Zip(values, (k, v) => new { k, v }).ToDictionary(x => x.k, x => x.v);
        }
        catch (Exception)
        {
            Debug.Log("Could not load dictionaries from config file!");
        }
        return langDictionary;
    }

    /// <summary>
    /// An unrecognised code keeps the current dictionary, but the event is still triggered.
    /// </summary>
    internal void LangChange(string lang)
    {
        if (lang == "SK")
        {
            _actualDict = _skDict;
        }
        else if (lang == "EN")
        {
            _actualDict = _enDict;
        }
        else if (lang == "DE")
        {
            _actualDict = _deDict;
        }
        EventManager.Instance.TriggerEvent("onLangChanged");
    }

    /// <summary>
    /// Falls back to the key itself, so "Save" with no entry returns "Save".
    /// </summary>
    internal string GetValue(string key)
    {
        if (!_actualDict.TryGetValue(key, out string value))
        {
            return key;
        }
        return value;
    }

    /// <summary>
    /// Does a reverse lookup by scanning all entries. When several keys share the value, the first
    /// in enumeration order wins, and an unknown value is returned unchanged.
    /// </summary>
    internal string GetKey(string value)
    {
        if (_actualDict.ContainsValue(value))
        {
            return _actualDict.FirstOrDefault(x => x.Value == value).Key;
        }
        return value;
    }
}
