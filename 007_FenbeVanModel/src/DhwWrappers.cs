using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace FenbeVan.Model;

/// <summary>A hot-water storage tank (<c>&lt;DHW_TANK&gt;</c>), with its child pipes and pump.</summary>
public sealed class DhwTankWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private readonly XElement _el;

    public DhwTankWrapper(XElement el, IReadOnlyList<DhwPipeWrapper> pipes, DhwPumpWrapper? pump) : base(el)
    {
        _el = el;
        Pipes = pipes;
        Pump = pump;
    }

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    /// <summary>Number — a multi-tank set (<c>&lt;no, R8.4&gt;</c>; XML stores it numerically).</summary>
    public int Count
    {
        // A missing or unparseable <no> reads as 1, and a fractional value is rounded, so "2.6"
        // gives 3.
        get => double.TryParse(_el.Element("no")?.Value, NumberStyles.Any, Inv, out var v) ? (int)System.Math.Round(v) : 1;
        // Written with the current culture, unlike the other numeric setters, which use the
        // invariant culture.
        set => _el.SetElementValue("no", value.ToString());
    }

    /// <summary>Volume (l).</summary>
    public double Volume
    {
        get => ParseDouble(_el.Element("vol")?.Value);
        set => _el.SetElementValue("vol", value.ToString(Inv));
    }

    /// <summary>Outlet temperature (°C).</summary>
    public double OutletTemp
    {
        get => ParseDouble(_el.Element("outlet_temp")?.Value);
        set => _el.SetElementValue("outlet_temp", value.ToString(Inv));
    }

    /// <summary>Heat loss (W).</summary>
    public double HeatLoss
    {
        get => ParseDouble(_el.Element("heat_loss")?.Value);
        set => _el.SetElementValue("heat_loss", value.ToString(Inv));
    }

    /// <summary>B-factor.</summary>
    public double BFactor
    {
        get => ParseDouble(_el.Element("b")?.Value);
        set => _el.SetElementValue("b", value.ToString(Inv));
    }

    /// <summary>Whether the tank receives solar heat (<c>solar_heat</c>).</summary>
    public bool SolarHeat
    {
        // Only the exact text ".T." counts as true, so ".t." or "true" reads as false.
        get => _el.Element("solar_heat")?.Value == ".T.";
        set => _el.SetElementValue("solar_heat", value ? ".T." : ".F.");
    }

    /// <summary>DHW part (<c>dhw_part</c>).</summary>
    public double DhwPart
    {
        // A missing dhw_part reads as 1.0, so the whole tank counts as DHW unless the XML says
        // otherwise.
        get => ParseDouble(_el.Element("dhw_part")?.Value, @default: 1.0);
        set => _el.SetElementValue("dhw_part", value.ToString(Inv));
    }

    /// <summary>DHW electric-heating mode (<c>has_el_heat</c>).</summary>
    public string ElHeat
    {
        get
        {
            // A missing attribute falls back to ".DHW_N.", and the value is upper-cased before it
            // is mapped.
            var mode = (_el.Element("has_el_heat")?.Value ?? ".DHW_N.").ToUpperInvariant();
            // The forms without an underscore, ".DHWA." and ".DHWS.", are read as ".DHW_A." and
            // ".DHW_S.". Any other value passes through upper-cased, and the setter stores
            // whatever it is given without mapping it back.
            return mode switch
            {
                ".DHWA." => ".DHW_A.",
                ".DHWS." => ".DHW_S.",
                _ => mode,
            };
        }
        set => _el.SetElementValue("has_el_heat", value);
    }

    /// <summary>Exposed tank surface, a dotted code (<c>tank_surface_exposed</c>, e.g. <c>.DHW_X.</c>).</summary>
    public string TankSurfaceExposed
    {
        get => _el.Element("tank_surface_exposed")?.Value ?? "";
        set => _el.SetElementValue("tank_surface_exposed", value);
    }

    /// <summary>Pump power (W).</summary>
    public double PumpPower
    {
        get => ParseDouble(_el.Element("p")?.Value);
        set => _el.SetElementValue("p", value.ToString(Inv));
    }

    /// <summary>Efficiency (<c>eff</c>).</summary>
    public double LoadEff
    {
        get => ParseDouble(_el.Element("eff")?.Value);
        set => _el.SetElementValue("eff", value.ToString(Inv));
    }

    /// <summary>Regulation (<c>reg</c>).</summary>
    public bool Regulated
    {
        get => _el.Element("reg")?.Value == ".T.";
        set => _el.SetElementValue("reg", value ? ".T." : ".F.");
    }

    /// <summary>Child pipes (<c>has_dhw_pipe</c> references) in document order.</summary>
    public IReadOnlyList<DhwPipeWrapper> Pipes { get; private set; }

    /// <summary>The circulation pump (<c>has_dhw_pump_circ</c>).</summary>
    public DhwPumpWrapper? Pump { get; private set; }

    /// <summary>Called after the components are (re)created, with the rID→element map, so the pump
    /// and pipe wrappers are rebuilt.</summary>
    public void RefreshComponents(Dictionary<string, XElement> byRid)
    {
        // Builds a new list rather than changing the old one, so callers that still hold the
        // previous Pipes keep an unchanged snapshot.
        var pipes = new List<DhwPipeWrapper>();
        // has_dhw_pipe holds rIDs separated by spaces. Repeated spaces give no empty entries, and
        // a missing element gives no pipes.
        foreach (var r in _el.Element("has_dhw_pipe")?.Value?.Split(' ', System.StringSplitOptions.RemoveEmptyEntries) ?? System.Array.Empty<string>())
            if (byRid.TryGetValue(r, out var be)) pipes.Add(new DhwPipeWrapper(be));
        Pipes = pipes;

        var pumpRef = _el.Element("has_dhw_pump_circ")?.Value;
        // An empty or unresolved pump reference clears Pump, so a pump removed from the map does
        // not survive a refresh.
        if (!string.IsNullOrEmpty(pumpRef) && byRid.TryGetValue(pumpRef!, out var pe))
        {
            var tubes = new List<DhwPipeWrapper>();
            // The pump's circulation pipes come from its own has_tube list, which is separate from
            // the tank's has_dhw_pipe.
            foreach (var r in pe.Element("has_tube")?.Value?.Split(' ', System.StringSplitOptions.RemoveEmptyEntries) ?? System.Array.Empty<string>())
                if (byRid.TryGetValue(r, out var te)) tubes.Add(new DhwPipeWrapper(te));
            Pump = new DhwPumpWrapper(pe, tubes);
        }
        else Pump = null;
    }

    /// <summary>
    /// Accepts invariant-culture text only. Missing, empty or unparseable text returns the default,
    /// so a bad value cannot be told apart from a stored 0.
    /// </summary>
    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}

/// <summary>A DHW circulation pipe (<c>&lt;DHW_PIPE&gt;</c>) — tank-dialog route/loss columns.</summary>
public sealed class DhwPipeWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private XElement _el;

    public DhwPipeWrapper(XElement el) : base(el) => _el = el;

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    /// <summary>Length (m) — <c>tube_len</c> (legacy builds stored it as <c>len</c>).</summary>
    public double Length
    {
        // A tube_len of exactly 0 falls back to len, so an explicit zero beside a legacy len reads
        // as the legacy value.
        get { var p = ParseDouble(_el.Element("tube_len")?.Value); return p == 0 ? ParseDouble(_el.Element("len")?.Value) : p; }
        // Writes to len when that legacy element exists, and to tube_len when it exists or len is
        // absent, so a file holding both reads back the value just written.
        set { if (_el.Element("len") != null) _el.SetElementValue("len", value.ToString(Inv)); if (_el.Element("tube_len") != null || _el.Element("len") == null) _el.SetElementValue("tube_len", value.ToString(Inv)); }
    }

    /// <summary>Linear loss Ψ (W/(m·b)) — <c>tube_psi</c> (legacy <c>psi</c>).</summary>
    public double Psi
    {
        // Same rules as Length: a tube_psi of 0 or missing falls back to psi.
        get { var p = ParseDouble(_el.Element("tube_psi")?.Value); return p == 0 ? ParseDouble(_el.Element("psi")?.Value) : p; }
        set { if (_el.Element("psi") != null) _el.SetElementValue("psi", value.ToString(Inv)); if (_el.Element("tube_psi") != null || _el.Element("psi") == null) _el.SetElementValue("tube_psi", value.ToString(Inv)); }
    }

    /// <summary>b-factor — <c>tube_b</c> (legacy <c>b</c>).</summary>
    public double BFactor
    {
        // Same rules as Length: a tube_b of 0 or missing falls back to b.
        get { var p = ParseDouble(_el.Element("tube_b")?.Value); return p == 0 ? ParseDouble(_el.Element("b")?.Value) : p; }
        set { if (_el.Element("b") != null) _el.SetElementValue("b", value.ToString(Inv)); if (_el.Element("tube_b") != null || _el.Element("b") == null) _el.SetElementValue("tube_b", value.ToString(Inv)); }
    }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}

/// <summary>A DHW circulation pump (<c>&lt;DHW_PUMP_CIRC&gt;</c>).</summary>
public sealed class DhwPumpWrapper : WrapperBase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private XElement _el;

    public DhwPumpWrapper(XElement el, IReadOnlyList<DhwPipeWrapper> pipes) : base(el)
    {
        _el = el;
        Pipes = pipes;
    }

    public string Name
    {
        get => _el.Element("id")?.Value ?? "";
        set => _el.SetElementValue("id", value);
    }

    /// <summary>Factor <c>r_fac</c>.</summary>
    public double RFac
    {
        // A missing r_fac reads as 1.0, the neutral value for a multiplier.
        get => ParseDouble(_el.Element("r_fac")?.Value, @default: 1.0);
        set => _el.SetElementValue("r_fac", value.ToString(Inv));
    }

    /// <summary>Factor <c>n_cp</c>.</summary>
    public double NCp
    {
        get => ParseDouble(_el.Element("n_cp")?.Value, @default: 1.0);
        set => _el.SetElementValue("n_cp", value.ToString(Inv));
    }

    /// <summary>Power (W) — <c>p_eff</c>.</summary>
    public double Power
    {
        get => ParseDouble(_el.Element("p_eff")?.Value);
        set => _el.SetElementValue("p_eff", value.ToString(Inv));
    }

    /// <summary>Second pump operation point (<c>n_cp2</c>, optional).</summary>
    public double NCp2
    {
        // An optional field that reads as 0 when absent, unlike NCp, which reads as 1.
        get => ParseDouble(_el.Element("n_cp2")?.Value);
        set => _el.SetElementValue("n_cp2", value.ToString(Inv));
    }

    /// <summary>Second pump power (<c>p_eff2</c>, optional).</summary>
    public double Power2
    {
        get => ParseDouble(_el.Element("p_eff2")?.Value);
        set => _el.SetElementValue("p_eff2", value.ToString(Inv));
    }

    /// <summary>Electric heat tracing (<c>el_tracing</c>).</summary>
    public bool ElTracing
    {
        get => _el.Element("el_tracing")?.Value == ".T.";
        set => _el.SetElementValue("el_tracing", value ? ".T." : ".F.");
    }

    /// <summary>The circulation pipes (<c>has_tube</c> references of the pump).</summary>
    public IReadOnlyList<DhwPipeWrapper> Pipes { get; }

    private static double ParseDouble(string? s, double @default = 0.0) =>
        double.TryParse(s, NumberStyles.Any, Inv, out var v) ? v : @default;
}
