/*
 * Wraps a project XDocument in place and exposes typed wrappers for the building and its systems,
 * resolving has_* references through a rid index that is built lazily and cleared whenever a root
 * element is added or removed. The constructor first gives each root element and comment line that
 * lacks a uid a new one, reads the saving version and runs the legacy cooling migration, and only
 * then wraps, so the wrappers see the migrated XML. Add methods create a root element with the
 * next free rid and link it from a parent's reference list; remove methods delete owned children,
 * the element and every reference token naming it. These edits leave the wrapper lists as they
 * are, while the Ensure methods cache the wrapper they create. ToXmlBytes stamps the version and
 * writes Latin-1 bytes.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>
/// The live project model: one XDocument (a flat list of rid-carrying elements under the root,
/// linked by has_* references holding "#n" tokens, "$" for none) and wrappers over its own
/// elements. Nothing is copied, so undo and the pages edit the same elements the wrappers read.
/// The lists are built once per instance (QualaRia matches shadings by identity); structural
/// changes edit the XML and the pages rebuild the model with FromDocument afterwards.
/// </summary>
public sealed class Be05Model
{
    /// <summary>The app version, set at start-up; stamped into saved files.</summary>
    public static string EngineVersion { get; set; } = "";

    /// <summary>
    /// Order matters: WrapHeatDist passes the four wrapped lists to HeatDistributionWrapper by
    /// position, so index 0 is pump_const_year through index 3 pump_combi.
    /// </summary>
    private static readonly string[] PumpTags = ["pump_const_year", "pump_const_hs", "pump_timereg_hs", "pump_combi"];

    /// <summary>
    /// Cached rid index; null means stale. Each method that adds or removes a root element resets
    /// it, and the Index getter rebuilds it on the next access.
    /// </summary>
    private Dictionary<string, XElement>? _index;

    public XDocument Document { get; }

    /// <summary>The version that saved the file (root attribute version); null for old files.</summary>
    public Version? SourceVersion { get; }

    /// <summary>The result of the legacy cooling migration at load; non-null marks the model dirty.</summary>
    public LegacyCoolingMigration? LegacyCoolingMigration { get; }

    public string Name => Building?.Name ?? "";

    public BuildingWrapper? Building { get; }
    public DescriptWrapper? Description { get; private set; }
    public CommentsWrapper? Comments { get; }
    public IReadOnlyList<OpaqueConstructWrapper> OpaqueElements { get; }
    public IReadOnlyList<ColdBridgeWrapper> ColdBridges { get; }
    public IReadOnlyList<TranspConstructWrapper> Windows { get; }
    public IReadOnlyList<ShadingWrapper> Shadings { get; }
    public IReadOnlyList<UnheatedSpaceWrapper> UnheatedSpaces { get; }
    public IReadOnlyList<VentilationWrapper> Ventilations { get; }
    public HeatedRoomWrapper? HeatedRoom { get; }
    public IReadOnlyList<HeatedRoomWrapper> HeatedRooms { get; }
    public UsageWrapper? Usage { get; }
    public LightingWrapper? Lighting { get; }
    public DhwSystemWrapper? DhwSystem { get; private set; }
    public HeaterElWrapper? HeaterEl { get; }
    public HeaterGasWrapper? HeaterGas { get; }
    public CoolingWrapper? Cooling { get; }
    public HeatDistributionWrapper? HeatDistribution { get; private set; }
    public IReadOnlyList<BoilerWrapper> Boilers { get; }
    public IReadOnlyList<HeatPumpWrapper> HeatPumps { get; }
    public IReadOnlyList<SolarCollectorWrapper> SolarCollectors { get; }
    public IReadOnlyList<PvPanelWrapper> PvPanels { get; }
    public IReadOnlyList<WindMillWrapper> WindMills { get; }
    public BatteryWrapper? Battery { get; }
    public DistrictExchangerWrapper? DistrictExchanger { get; }
    public OtherHeatingWrapper? OtherHeating { get; }

    private Be05Model(XDocument doc)
    {
        Document = doc;
        // A document without a root cannot be wrapped, so construction fails before any wrapper is
        // built.
        var root = doc.Root ?? throw new InvalidOperationException("Empty XML document.");
        // Files of the old program carry only rid; undo finds elements by uid.
        foreach (var el in root.Elements().Concat(root.Elements("COMMENTS").Elements("LINE")))
            if (el.Attribute("uid") is null) el.SetAttributeValue("uid", NewUid());
        // Example: version="1.4.2" parses to 1.4.2; a missing or unparsable attribute gives null.
        SourceVersion = Version.TryParse((string?)root.Attribute("version"), out var v) ? v : null;
        // Runs before any wrapper is built, so the wrappers below read whatever the migration
        // changed.
        LegacyCoolingMigration = LegacyCoolingFractionMigration.Apply(doc);

        // Read once here; when it is null, every building-level reference below resolves to
        // nothing and the lists come out empty, since Ref and Refs accept a null parent.
        var bld = BuildingEl;
        Building = bld is null ? null : new BuildingWrapper(bld);
        Description = root.Element("DESCRIPT") is { } d ? new DescriptWrapper(d) : null;
        Comments = root.Element("COMMENTS") is { } c
            ? new CommentsWrapper(c, c.Elements("LINE").Select(l => new CommentLineWrapper(l)).ToList()) : null;
        // Like the parser: every rid'd SHADING, and windows point at these same instances.
        Shadings = root.Elements("SHADING").Where(e => e.Attribute("rid") != null).Select(e => new ShadingWrapper(e)).ToList();
        OpaqueElements = Wrap(bld, "has_opaque_const", e => new OpaqueConstructWrapper(e));
        ColdBridges = Wrap(bld, "has_cold_bridge", e => new ColdBridgeWrapper(e));
        // Each window reuses the ShadingWrapper from Shadings whose element its has_shading names,
        // rather than a new wrapper, so identity comparisons between a window's shading and the
        // list hold; a window without a valid reference gets null.
        Windows = Wrap(bld, "has_transp_const", e => new TranspConstructWrapper(e)
        {
            Shading = Shadings.FirstOrDefault(s => Ref(e, "has_shading") == s.Element)
        });
        UnheatedSpaces = Wrap(bld, "has_unheated_space", e =>
        {
            // The wrapper starts with empty element lists and fills them from the index.
            var w = new UnheatedSpaceWrapper(e, [], []);
            w.RefreshElements(Index);
            return w;
        });
        Ventilations = Wrap(bld, "has_ventilation", e => new VentilationWrapper(e));
        HeatedRoom = Ref(bld, "has_heated_room") is { } hr ? new HeatedRoomWrapper(hr) : null;
        // A list of zero or one item over the single has_heated_room reference.
        HeatedRooms = HeatedRoom is null ? [] : [HeatedRoom];
        if (Ref(bld, "has_usage") is { } u)
        {
            Usage = new UsageWrapper(u, []);
            Usage.RefreshLoads(Index);
        }
        if (Ref(bld, "has_lighting") is { } li)
        {
            Lighting = new LightingWrapper(li, [], []);
            Lighting.RefreshLoads(Index);
        }
        DhwSystem = Ref(bld, "has_hot_water") is { } dhw ? WrapDhw(dhw) : null;
        HeaterEl = Ref(bld, "has_el_heater") is { } he ? new HeaterElWrapper(he) : null;
        HeaterGas = Ref(bld, "has_gas_heater") is { } hg ? new HeaterGasWrapper(hg) : null;
        Cooling = Ref(bld, "has_cooling") is { } co ? new CoolingWrapper(co) : null;
        // Only the first resolvable entry of the heat distribution list is wrapped; further
        // entries stay in the XML untouched.
        HeatDistribution = Refs(bld, "has_heat_distribution").FirstOrDefault() is { } hd ? WrapHeatDist(hd) : null;

        // Every heating system list hangs off HEATING_SYSTEMS; a null hs makes all of them empty
        // and the singles null.
        var hs = Ref(bld, "has_heating_systems");
        Boilers = Wrap(hs, "has_boiler", e => new BoilerWrapper(e));
        HeatPumps = Wrap(hs, "has_heat_pump", WrapHeatPump);
        SolarCollectors = Wrap(hs, "has_solar_collector", e => new SolarCollectorWrapper(e));
        PvPanels = Wrap(hs, "has_pv_cell", e => new PvPanelWrapper(e));
        WindMills = Wrap(hs, "has_wind_mill", e => new WindMillWrapper(e));
        Battery = Ref(hs, "has_battery") is { } ba ? new BatteryWrapper(ba) : null;
        DistrictExchanger = Ref(hs, "has_d_h_exch") is { } dx ? new DistrictExchangerWrapper(dx) : null;
        OtherHeating = Ref(hs, "has_sup_room_heat") is { } oh ? new OtherHeatingWrapper(oh) : null;
    }

    // ---- Factory, load and save ----------------------------------------------

    /// <summary>Wraps the given document in place (no copy).</summary>
    public static Be05Model FromDocument(XDocument doc) => new(doc);

    /// <summary>Loads .bex or .bexml; the reader honours the ISO-8859-1 declaration.</summary>
    public static Be05Model LoadFromFile(string path)
    {
        // The stream is disposed once XDocument.Load has read it all, since the document keeps no
        // link to it.
        using var s = File.OpenRead(path);
        return new(XDocument.Load(s));
    }

    /// <summary>Browser upload streams allow only asynchronous reads, so the bytes are copied first.</summary>
    public static async Task<Be05Model> LoadFromStreamAsync(Stream s)
    {
        var ms = new MemoryStream();
        await s.CopyToAsync(ms);
        // Rewinds after copying, or Load would start at the end and find no content.
        ms.Position = 0;
        return new(XDocument.Load(ms));
    }

    /// <summary>ISO-8859-1 bytes with their declaration, stamped with EngineVersion.</summary>
    public byte[] ToXmlBytes()
    {
        // Stamping edits the live document, so the version attribute stays in the model after
        // saving; with an empty EngineVersion the root keeps whatever version it had.
        if (EngineVersion != "") Document.Root!.SetAttributeValue("version", EngineVersion);
        using var ms = new MemoryStream();
        // The declaration is written by hand with OmitXmlDeclaration set, so the header is exactly
        // this ISO-8859-1 form followed by CRLF.
        ms.Write(Encoding.Latin1.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\r\n"));
        // Characters outside Latin-1 are written as character references by the writer.
        using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = Encoding.Latin1, OmitXmlDeclaration = true, Indent = true }))
            Document.Root!.WriteTo(w);
        // The writer's using block has flushed everything into ms by this point.
        return ms.ToArray();
    }

    // ---- Building parts ------------------------------------------------------

    public DescriptWrapper EnsureDescription() =>
        Description ??= new DescriptWrapper(Document.Root!.Element("DESCRIPT") ?? NewElement("DESCRIPT"));

    public CommentLineWrapper AddComment()
    {
        // A COMMENTS container is created as a rid'd root element when absent; the LINE gets only
        // a uid, since it lives inside COMMENTS and in no reference list.
        var comments = Document.Root!.Element("COMMENTS") ?? NewElement("COMMENTS");
        var line = new XElement("LINE", new XAttribute("uid", NewUid()));
        comments.Add(line);
        return new CommentLineWrapper(line);
    }

    /// <summary>
    /// Comment lines carry no rid, so no reference list needs cleaning up.
    /// </summary>
    public void RemoveComment(CommentLineWrapper line) => line.Element.Remove();

    /// <summary>
    /// AddTo creates the element and appends its rid to BUILDING/has_cold_bridge; Bld creates a
    /// BUILDING if the document has none.
    /// </summary>
    public ColdBridgeWrapper AddColdBridge() => new(AddTo(Bld, "has_cold_bridge", "COLD_BRIDGE"));
    /// <summary>
    /// Example: AddColdBridges(3) calls AddColdBridge three times, so rids such as #12, #13 and #14
    /// follow the highest existing one.
    /// </summary>
    public IReadOnlyList<ColdBridgeWrapper> AddColdBridges(int n) => Many(n, AddColdBridge);
    /// <summary>
    /// Each referenced element is deleted, and RemoveElement strips its rid, so the list ends as
    /// "$".
    /// </summary>
    public void ClearColdBridges() => RemoveAll(Bld, "has_cold_bridge");
    public void RemoveColdBridge(ColdBridgeWrapper cb) => RemoveElement(cb.Element);

    public TranspConstructWrapper AddWindow() => new(AddTo(Bld, "has_transp_const", "TRANSP_CONSTR"));
    public IReadOnlyList<TranspConstructWrapper> AddWindows(int n) => Many(n, AddWindow);
    public void ClearWindows() => RemoveAll(Bld, "has_transp_const");
    public void RemoveWindow(TranspConstructWrapper w) => RemoveElement(w.Element);

    /// <summary>A root SHADING, also listed in BUILDING/has_shading (the page's ownership parent).</summary>
    public ShadingWrapper AddShading() => new(AddTo(Bld, "has_shading", "SHADING"));
    public IReadOnlyList<ShadingWrapper> AddShadings(int n) => Many(n, AddShading);
    public void ClearShadings()
    {
        // Clears every root SHADING, not only those listed in has_shading; ToList snapshots the
        // sequence, because removal would disrupt the lazy enumeration.
        foreach (var s in Document.Root!.Elements("SHADING").ToList()) RemoveElement(s);
    }
    public void RemoveShading(ShadingWrapper s) => RemoveElement(s.Element);

    public UnheatedSpaceWrapper AddUnheatedSpace() => new(AddTo(Bld, "has_unheated_space", "UNHEATED_SPACE"), [], []);
    /// <summary>
    /// Also deletes the elements the space lists under has_int_const and has_ext_const.
    /// </summary>
    public void RemoveUnheatedSpace(UnheatedSpaceWrapper usw) => RemoveElement(usw.Element, "has_int_const", "has_ext_const");

    /// <summary>tag is has_int_const (towards heated rooms) or has_ext_const (towards outside).</summary>
    public UnheatedElementWrapper AddUnheatedElement(UnheatedSpaceWrapper usw, string tag) => new(AddTo(usw.Element, tag, "ENVELOPE"));
    /// <summary>
    /// RemoveElement also strips the element's rid from the space's list.
    /// </summary>
    public void RemoveUnheatedElement(UnheatedSpaceWrapper usw, UnheatedElementWrapper ew, string tag) => RemoveElement(ew.Element);

    public VentilationWrapper AddVentilation(bool mechCooling, bool inclInCoolingFrac)
    {
        var el = AddTo(Bld, "has_ventilation", "VENTILATION");
        // ".T." and ".F." are the format's boolean spellings; both flags are set before the
        // wrapper reads the element.
        el.SetElementValue("mech_cooling", mechCooling ? ".T." : ".F.");
        el.SetElementValue("incl_in_cooling_frac", inclInCoolingFrac ? ".T." : ".F.");
        return new(el);
    }
    public IReadOnlyList<VentilationWrapper> AddVentilations(int n, bool mechCooling, bool inclInCoolingFrac) =>
        Many(n, () => AddVentilation(mechCooling, inclInCoolingFrac));
    public void ClearVentilations(Func<VentilationWrapper, bool> predicate)
    {
        // Wraps the current XML afresh rather than using Ventilations, so ventilations added since
        // the model was built are tested too; Wrap returns a finished list, so removal inside the
        // loop does not disturb it.
        foreach (var v in Wrap(BuildingEl, "has_ventilation", e => new VentilationWrapper(e)).Where(predicate))
            RemoveElement(v.Element);
    }
    public void RemoveVentilation(VentilationWrapper v) => RemoveElement(v.Element);

    /// <summary>
    /// AddSingle first removes the room already named by has_heated_room, so a building keeps at
    /// most one.
    /// </summary>
    public HeatedRoomWrapper AddHeatedRoom() => new(AddSingle(Bld, "has_heated_room", "HEATED_ROOM"));
    public void RemoveHeatedRoom() => RemoveElement(Ref(BuildingEl, "has_heated_room"));

    /// <summary>
    /// Single creates LIGHTING when the building has none; the load is then appended to its
    /// has_light_load list.
    /// </summary>
    public LightLoadWrapper AddLightLoad() => new(AddTo(Single(Bld, "has_lighting", "LIGHTING"), "has_light_load", "LIGHT_LOAD"));
    public IReadOnlyList<LightLoadWrapper> AddLightLoads(int n) => Many(n, AddLightLoad);
    public void ClearLightLoads() => RemoveAll(Ref(BuildingEl, "has_lighting"), "has_light_load");
    public void RemoveLightLoad(LightLoadWrapper l) => RemoveElement(l.Element);

    public CoolingWrapper AddCooling() => new(AddSingle(Bld, "has_cooling", "COOLING"));
    public void RemoveCooling() => RemoveElement(Ref(BuildingEl, "has_cooling"));

    public HeaterElWrapper AddHeaterEl() => new(AddSingle(Bld, "has_el_heater", "HEATER_EL"));
    public void RemoveHeaterEl() => RemoveElement(Ref(BuildingEl, "has_el_heater"));

    public HeaterGasWrapper AddHeaterGas() => new(AddSingle(Bld, "has_gas_heater", "HEATER_GAS"));
    public void RemoveHeaterGas() => RemoveElement(Ref(BuildingEl, "has_gas_heater"));

    // ---- Hot water -------------------------------------------------------------

    public DhwSystemWrapper EnsureDhwSystem() => DhwSystem ??= WrapDhw(Single(Bld, "has_hot_water", "DHW_SYSTEM"));

    /// <summary>
    /// EnsureDhwSystem creates DHW_SYSTEM on first use and caches its wrapper in DhwSystem.
    /// </summary>
    public DhwTankWrapper AddDhwTank() => new(AddTo(EnsureDhwSystem().Element, "has_dhw_tank", "DHW_TANK"), [], null);
    /// <summary>
    /// The owned tags are passed down the recursion, so the tank's pipes, its circulation pump and
    /// that pump's has_tube pipes all go.
    /// </summary>
    public void RemoveDhwTank(DhwTankWrapper t) => RemoveElement(t.Element, "has_dhw_pipe", "has_dhw_pump_circ", "has_tube");

    public DhwPipeWrapper AddDhwTankPipe(DhwTankWrapper t) => new(AddTo(t.Element, "has_dhw_pipe", "DHW_PIPE"));
    public void RemoveDhwTankPipe(DhwTankWrapper t, DhwPipeWrapper p) => RemoveElement(p.Element);

    /// <summary>
    /// AddSingle replaces any pump already linked from the tank.
    /// </summary>
    public DhwPumpWrapper AddDhwTankPump(DhwTankWrapper t) => new(AddSingle(t.Element, "has_dhw_pump_circ", "DHW_PUMP_CIRC"), []);
    public void RemoveDhwTankPump(DhwTankWrapper t) => RemoveElement(Ref(t.Element, "has_dhw_pump_circ"), "has_tube");

    /// <summary>The page passes the tank's pump, which may be absent: then nothing happens.</summary>
    public DhwPipeWrapper? AddDhwPumpPipe(DhwPumpWrapper? pump) =>
        pump is null ? null : new(AddTo(pump.Element, "has_tube", "DHW_PIPE"));
    public void RemoveDhwPumpPipe(DhwPumpWrapper? pump, DhwPipeWrapper p) => RemoveElement(p.Element);

    // ---- Heat distribution -------------------------------------------------

    /// <summary>Called during render, so it returns a usable wrapper at once (no rebuild follows).</summary>
    public HeatDistributionWrapper EnsureHeatDistribution()
    {
        // Returning the cached wrapper first keeps repeated render calls from creating elements.
        if (HeatDistribution != null) return HeatDistribution;
        var hd = Refs(BuildingEl, "has_heat_distribution").FirstOrDefault();
        if (hd is null)
        {
            hd = AddTo(Bld, "has_heat_distribution", "HEAT_DISTRIBUTION");
            // A new distribution gets default temperatures, inlet 65 and return 45, each in its
            // own single-referenced element.
            AddSingle(hd, "inlet_temp", "INLET_TEMP").SetElementValue("temp", "65");
            AddSingle(hd, "return_temp", "RETURN_TEMP").SetElementValue("temp", "45");
        }
        // Assigning caches the wrapper for the next call.
        return HeatDistribution = WrapHeatDist(hd);
    }

    public HeatTubeWrapper AddHeatTube() => new(AddTo(EnsureHeatDistribution().Element, "has_tube", "HEAT_TUBE"));
    public void RemoveHeatTube(HeatTubeWrapper t) => RemoveElement(t.Element);

    /// <summary>pumpTag is one of pump_const_year, pump_const_hs, pump_timereg_hs, pump_combi.</summary>
    public DistPumpWrapper AddDistPump(string pumpTag)
    {
        var hd = EnsureHeatDistribution().Element;
        // The pump is listed under the tag itself; the wrapper keeps the distribution element as
        // Parent for later type changes.
        return new(AddTo(hd, pumpTag, "DIST_PUMP"), hd) { PumpType = pumpTag };
    }
    public void RemoveDistPump(DistPumpWrapper p) => RemoveElement(p.Element);

    /// <summary>Moves the pump's rid from the list named by its PumpType to newTag.</summary>
    public void UpdatePumpType(DistPumpWrapper pump, string newTag)
    {
        // Example: pump #30 moving from pump_const_year to pump_combi leaves pump_const_year,
        // which becomes "$" if #30 was its only token, and is appended to pump_combi. No element
        // is created or removed, so the index stays valid.
        if (pump.PumpType == newTag) return;
        var rid = Rid(pump.Element);
        if (pump.Parent.Element(pump.PumpType) is { } old) RemoveToken(old, rid);
        AddRef(pump.Parent, newTag, rid);
        pump.PumpType = newTag;
    }

    // ---- Heating systems ---------------------------------------------------

    public BoilerWrapper AddBoiler() => new(AddTo(Hs, "has_boiler", "BOILER"));
    public void RemoveBoiler(BoilerWrapper b) => RemoveElement(b.Element);

    /// <summary>A combined heat pump with its two components (room heating and hot water).</summary>
    public HeatPumpWrapper AddHeatPump()
    {
        var el = AddTo(Hs, "has_heat_pump", "HEAT_PUMP");
        // Marked as combined, with both components created as VP_COMP elements under room_heating
        // and dhw.
        el.SetElementValue("has_type", ".VP_COMB.");
        AddSingle(el, "room_heating", "VP_COMP");
        AddSingle(el, "dhw", "VP_COMP");
        return WrapHeatPump(el);
    }
    /// <summary>
    /// Both component elements are removed with the pump.
    /// </summary>
    public void RemoveHeatPump(HeatPumpWrapper hp) => RemoveElement(hp.Element, "room_heating", "dhw");

    public SolarCollectorWrapper AddSolarCollector() => new(AddTo(Hs, "has_solar_collector", "SOLAR_COLLECTOR"));
    public void RemoveSolarCollector(SolarCollectorWrapper s) => RemoveElement(s.Element);

    public PvPanelWrapper AddPvPanel() => new(AddTo(Hs, "has_pv_cell", "PV_CELL"));
    public void RemovePvPanel(PvPanelWrapper p) => RemoveElement(p.Element);

    public WindMillWrapper AddWindMill() => new(AddTo(Hs, "has_wind_mill", "WIND_MILL"));
    public void RemoveWindMill(WindMillWrapper w) => RemoveElement(w.Element);

    public DistrictExchangerWrapper AddDistrictExchanger() => new(AddSingle(Hs, "has_d_h_exch", "D_H_EXCH"));
    /// <summary>
    /// Looks through the existing heating systems without creating them, unlike Hs; when there are
    /// none, RemoveElement gets null and returns.
    /// </summary>
    public void RemoveDistrictExchanger() => RemoveElement(Ref(Ref(BuildingEl, "has_heating_systems"), "has_d_h_exch"));

    public OtherHeatingWrapper AddOtherHeating() => new(AddSingle(Hs, "has_sup_room_heat", "SUP_ROOM_HEAT"));
    public void RemoveOtherHeating() => RemoveElement(Ref(Ref(BuildingEl, "has_heating_systems"), "has_sup_room_heat"));

    // ---- Wrapping ------------------------------------------------------------

    private DhwSystemWrapper WrapDhw(XElement el)
    {
        var w = new DhwSystemWrapper(el, []);
        w.RefreshComponents(Index);
        return w;
    }

    private HeatDistributionWrapper WrapHeatDist(XElement el)
    {
        // One list per PumpTags entry, each wrapper given its tag as PumpType.
        var pumps = PumpTags.Select(tag => Wrap(el, tag, p => new DistPumpWrapper(p, el) { PumpType = tag })).ToList();
        return new HeatDistributionWrapper(el, Ref(el, "inlet_temp"), Ref(el, "return_temp"),
            Wrap(el, "has_tube", e => new HeatTubeWrapper(e)), pumps[0], pumps[1], pumps[2], pumps[3]);
    }

    private HeatPumpWrapper WrapHeatPump(XElement el) =>
        new(el, Ref(el, "room_heating") is { } r ? new VpCompWrapper(r) : null,
                Ref(el, "dhw") is { } d ? new VpCompWrapper(d) : null);

    /// <summary>
    /// Materializes at once, so the caller holds a fixed list even when the XML changes later.
    /// </summary>
    private List<T> Wrap<T>(XElement? parent, string tag, Func<XElement, T> wrap) => Refs(parent, tag).Select(wrap).ToList();

    private static List<T> Many<T>(int n, Func<T> add) => Enumerable.Range(0, n).Select(_ => add()).ToList();

    // ---- References ----------------------------------------------------------

    /// <summary>The first rid'd BUILDING, as the parser takes it.</summary>
    private XElement? BuildingEl => Document.Root!.Elements("BUILDING").FirstOrDefault(e => e.Attribute("rid") != null);
    /// <summary>
    /// Bld creates a BUILDING root element on demand, while BuildingEl only finds one; lookups and
    /// removals use BuildingEl, so they never add elements.
    /// </summary>
    private XElement Bld => BuildingEl ?? NewElement("BUILDING");
    /// <summary>
    /// Creates HEATING_SYSTEMS, and BUILDING if needed, on first access.
    /// </summary>
    private XElement Hs => Single(Bld, "has_heating_systems", "HEATING_SYSTEMS");

    /// <summary>rid → root element, rebuilt after elements are added or removed.</summary>
    private Dictionary<string, XElement> Index
    {
        get
        {
            if (_index != null) return _index;
            _index = new();
            foreach (var e in Document.Root!.Elements())
                if (e.Attribute("rid") is { } a) _index.TryAdd(a.Value.Trim(), e);
            return _index;
        }
    }

    /// <summary>
    /// Empty string for an element without a rid.
    /// </summary>
    private static string Rid(XElement el) => el.Attribute("rid")?.Value.Trim() ?? "";

    /// <summary>
    /// Example: "#3  #7" splits into two tokens, since empty entries are dropped.
    /// </summary>
    private static string[] Tokens(XElement refEl) => refEl.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>A list reference: only "#n" tokens that name an element resolve.</summary>
    private IEnumerable<XElement> Refs(XElement? parent, string tag) =>
        parent?.Element(tag) is { } r
            ? Tokens(r).Where(t => t.StartsWith('#') && Index.ContainsKey(t)).Select(t => Index[t]).ToList()
            : [];

    /// <summary>A single reference: exactly one "#n" token, else none.</summary>
    private XElement? Ref(XElement? parent, string tag) =>
        parent?.Element(tag)?.Value.Trim() is { } v && v.StartsWith('#') && Index.TryGetValue(v, out var el) ? el : null;

    private static void AddRef(XElement parent, string tag, string rid)
    {
        // A "$" placeholder is dropped before appending, so "$" plus #9 becomes "#9" and "#3" plus
        // #9 becomes "#3 #9"; a missing reference element is created.
        var list = parent.Element(tag) is { } r ? Tokens(r).Where(t => t != "$").ToList() : [];
        list.Add(rid);
        parent.SetElementValue(tag, string.Join(' ', list));
    }

    private static void RemoveToken(XElement refEl, string rid)
    {
        var rest = Tokens(refEl).Where(t => t != rid).ToList();
        // Removing the last token writes back "$", the format's not-set value.
        refEl.Value = rest.Count == 0 ? "$" : string.Join(' ', rest);
    }

    /// <summary>A new root element with the next rid and a fresh uid.</summary>
    private XElement NewElement(string name)
    {
        // Example: keys #3, #12 and #x give 3, 12 and 0, so the new element gets #13; an empty
        // index gives #1.
        var next = Index.Keys.Select(k => int.TryParse(k.TrimStart('#'), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        var el = new XElement(name, new XAttribute("rid", "#" + next), new XAttribute("uid", NewUid()));
        Document.Root!.Add(el);
        // Reset so the new rid resolves in later lookups.
        _index = null;
        return el;
    }

    private XElement AddTo(XElement parent, string tag, string name)
    {
        var el = NewElement(name);
        // NewElement has already added the element to the root; only the parent's link is added
        // here.
        AddRef(parent, tag, Rid(el));
        return el;
    }

    /// <summary>A new element in a single reference, replacing the one there.</summary>
    private XElement AddSingle(XElement parent, string tag, string name)
    {
        // Any element already in the reference is removed first and its rid stripped from every
        // list.
        RemoveElement(Ref(parent, tag));
        var el = NewElement(name);
        // Overwritten rather than appended, so the reference holds only the new rid.
        parent.SetElementValue(tag, Rid(el));
        return el;
    }

    /// <summary>The element a single reference names, created when absent.</summary>
    private XElement Single(XElement parent, string tag, string name) => Ref(parent, tag) ?? AddSingle(parent, tag, name);

    private void RemoveAll(XElement? parent, string tag)
    {
        // Refs returns a finished list, so removal does not disturb the loop.
        foreach (var el in Refs(parent, tag)) RemoveElement(el);
    }

    /// <summary>
    /// Removes the element and the elements it owns through the given references, and strips its
    /// rid from every reference list (a single reference becomes "$").
    /// </summary>
    private void RemoveElement(XElement? el, params string[] owned)
    {
        // A detached element, or null from a failed lookup, makes this a no-op; this also stops
        // the recursion at children already removed.
        if (el?.Parent is null) return;
        // Owned children go first, while the element still holds its reference lists.
        foreach (var tag in owned)
            foreach (var child in Refs(el, tag)) RemoveElement(child, owned);
        var rid = Rid(el);
        el.Remove();
        // Cleared at once, so no lookup returns the detached element.
        _index = null;
        // Without a rid nothing can point at the element, so no list needs updating.
        if (rid == "") return;
        // Checks each child of each root element; only leaves made wholly of "#n" and "$" tokens
        // count as references, so text values are left alone. Example: "#4 #9" loses #9 to become
        // "#4"; "#9" alone becomes "$".
        foreach (var r in Document.Root!.Elements().Elements())
            if (!r.HasElements && Tokens(r) is { Length: > 0 } t && t.Contains(rid) && t.All(x => x.StartsWith('#') || x == "$"))
                RemoveToken(r, rid);
    }

    /// <summary>
    /// 32 hex digits without dashes.
    /// </summary>
    private static string NewUid() => Guid.NewGuid().ToString("N");
}
