/*
 * Renders Blazor pages with bunit against the sample model set up by PageHost, then drives them as
 * a user would. Buttons, tabs and panel headers are found by their localized text, and the model
 * held by ModelStateService is then checked. One theory runs the same add, delete and undo cycle
 * over the plain data pages. Separate tests cover the router, the hot-water page, localization,
 * the ventilation table view, clamping of an out-of-range field, and the compare page with an
 * uploaded book. Undo clicks the first button in the markup, which is the toolbar's undo in the
 * section outlet rendered ahead of the page.
 */
using BeComponents.Pages;
using BeComponents.Services;
using Bunit;
using FenbeVan.Model;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Components.Tests;

public class PageTests
{
    /// <summary>
    /// Each row gives a page, the resource key of its add button, and a selector listing the item
    /// names in the model. Sections that hold at most one item go through One.
    /// </summary>
    public static TheoryData<Type, string, Func<Be05Model, IEnumerable<string>>> DataPages => new()
    {
        { typeof(Boiler), "BTN_ADD_BOILER", m => m.Boilers.Select(x => x.Name) },
        { typeof(BuildingData), "BTN_ADD_COMMENT", m => m.Comments?.Lines.Select(x => x.Text) ?? [] },
        { typeof(ColdBridges), "BTN_ADD_COLD_BRIDGE", m => m.ColdBridges.Select(x => x.Name) },
        { typeof(DistrictExchanger), "BTN_ADD_DH_EXCH", m => One(m.DistrictExchanger?.Name) },
        { typeof(HeatDistribution), "BTN_ADD_HEAT_TUBE", m => m.HeatDistribution?.Tubes.Select(x => x.Name) ?? [] },
        { typeof(HeatPump), "BTN_ADD_HEAT_PUMP", m => m.HeatPumps.Select(x => x.Name) },
        { typeof(Lighting), "BTN_ADD_LIGHT_LOAD", m => m.Lighting?.Loads.Select(x => x.Name) ?? [] },
        { typeof(MechanicalCooling), "BTN_ADD_COOLING", m => One(m.Cooling?.Name) },
        { typeof(OtherRoomHeating), "BTN_ADD_OTHER_HEATING", m => One(m.OtherHeating?.Name) },
        { typeof(PvPanel), "BTN_ADD_PV_PANEL", m => m.PvPanels.Select(x => x.Name) },
        { typeof(Shadows), "BTN_ADD_SHADING", m => m.Shadings.Select(x => x.Name) },
        { typeof(SolarCollector), "BTN_ADD_SOLAR_COLLECTOR", m => m.SolarCollectors.Select(x => x.Name) },
        { typeof(SummerComfort), "BTN_ADD_HEATED_ROOM", m => One(m.HeatedRoom?.Name) },
        { typeof(UnheatedSpaces), "BTN_ADD_UNHEATED", m => m.UnheatedSpaces.Select(x => x.Name) },
        { typeof(WaterHeaters), "BTN_ADD_HEATER_GAS", m => One(m.HeaterGas?.Name) },
        { typeof(WindMill), "BTN_ADD_WIND_MILL", m => m.WindMills.Select(x => x.Name) },
        { typeof(WindowsDoors), "BTN_ADD_WINDOW", m => m.Windows.Select(x => x.Name) },
    };

    /// <summary>
    /// A missing single section counts as zero items rather than one null name.
    /// </summary>
    private static IEnumerable<string> One(string? name) => name is null ? [] : [name];

    [Theory, MemberData(nameof(DataPages))]
    public async Task Data_page_shows_its_items_and_adds_deletes_and_undoes_one(Type page, string addKey, Func<Be05Model, IEnumerable<string>> items)
    {
        await using var ctx = PageHost.Start(out var state);
        var cut = ctx.Page(page);
        // Copied to a list so the later comparisons use the state before adding, not a live query.
        var before = items(state.Model!).ToList();
        Assert.All(before, name => Assert.Contains(name, cut.Markup));

        cut.Click(ctx, addKey);
        Assert.Equal(before.Count + 1, items(state.Model!).Count());
        // Every text the page reads is in the resources: no key shows instead of its text.
        Assert.DoesNotMatch(@"\b[A-Z]{2,}_[A-Z0-9_]+\b", string.Concat(cut.Nodes.Select(n => n.TextContent)));
        // The last error-styled button must delete the new item: the names then equal the list
        // from before adding.
        cut.FindAll("button.mud-error-text").Last().Click();
        Assert.Equal(before, items(state.Model!));
        // Undo reverts only the delete, so the count is back to one more than before.
        cut.Undo();
        Assert.Equal(before.Count + 1, items(state.Model!).Count());
    }

    [Fact]
    public async Task Router_builds_its_route_table_and_finds_the_dhw_page()
    {
        await using var ctx = PageHost.Start(out _);
        // Navigation happens before the Router renders, so it resolves the "brugsvand" route at
        // once. The DhwSystem page's add button proves which page was found.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("brugsvand");
        var cut = ctx.Render<Router>(p => p
            .Add(r => r.AppAssembly, typeof(DhwSystem).Assembly)
            .Add(r => r.Found, data => b => { b.OpenComponent<RouteView>(0); b.AddComponentParameter(1, nameof(RouteView.RouteData), data); b.CloseComponent(); }));
        Assert.Contains(ctx.Text("BTN_ADD_DHW_SYSTEM"), cut.Markup);
    }

    [Fact]
    public async Task Dhw_page_adds_a_system_a_tank_with_a_pipe_and_a_heater_and_undoes_the_heater()
    {
        await using var ctx = PageHost.Start(out var state);
        var cut = ctx.Page(typeof(DhwSystem));

        cut.Click(ctx, "BTN_ADD_DHW_SYSTEM");
        cut.Click(ctx, "BTN_ADD_DHW_TANK");
        Assert.Single(state.Model!.DhwSystem!.Tanks);
        // Expands the first panel, the new tank, so its pipes header and button render.
        cut.FindAll(".mud-expand-panel-header")[0].Click();
        // Clicks the icon button in the header row titled with the pipes section's text.
        cut.ClickBeside(ctx, "SECTION_DHW_TANK_PIPES");
        Assert.Single(state.Model!.DhwSystem!.Tanks[0].Pipes);

        // Moves to the water-heater tab of the same page before adding an electric heater.
        cut.Click(ctx, "NAV_WATER_HEATERS");
        cut.Click(ctx, "BTN_ADD_HEATER_EL");
        Assert.NotNull(state.Model!.HeaterEl);
        // Undo removes only the latest step, the heater.
        cut.Undo();
        Assert.Null(state.Model!.HeaterEl);
    }

    [Fact]
    public async Task A_page_shows_the_Danish_text_of_a_key_not_the_key()
    {
        await using var ctx = PageHost.Start(out _);
        var markup = ctx.Page(typeof(Boiler)).Markup;
        Assert.Contains("Tilføj kedel", markup);
        Assert.DoesNotContain("BTN_ADD_BOILER", markup);

        // The shell's EN switch: the same page then reads the English resources.
        BeCulture.Set("en");
        try
        {
            await using var en = PageHost.Start(out _);
            Assert.Contains("Add boiler", en.Page(typeof(Boiler)).Markup);
        }
        finally { BeCulture.Set("da"); }
    }

    [Fact]
    public async Task Assumptions_page_shows_the_models_climate_file()
    {
        await using var ctx = PageHost.Start(out _);
        // The sample model's climate file name must appear on the page.
        Assert.Contains("dry_2013", ctx.Page(typeof(Assumptions)).Markup);
    }

    [Fact]
    public async Task Ventilation_page_in_table_view_lists_adds_deletes_and_undoes_zones()
    {
        await using var ctx = PageHost.Start(out var state);
        var cut = ctx.Page(typeof(Ventilation));

        // The switch turns on table view, where the zones appear in a table.
        cut.Find("input.mud-switch-input").Change(true);
        Assert.Contains("Hele huset", cut.Find("table").TextContent);
        cut.Click(ctx, "BTN_ADD_VENT_ZONE");
        Assert.Equal(2, state.Model!.Ventilations.Count);
        // The first delete button removes "Hele huset", leaving the new zone, whose name is empty.
        cut.FindAll("button.mud-error-text")[0].Click();
        Assert.Equal("", Assert.Single(state.Model!.Ventilations).Name);
        cut.Undo();
        // Undo puts the deleted zone back in its old place, ahead of the new one.
        Assert.Equal(["Hele huset", ""], state.Model!.Ventilations.Select(v => v.Name));
    }

    [Fact]
    public async Task A_value_typed_past_its_limit_is_corrected_on_leaving_the_field_and_undone_without_a_conflict()
    {
        await using var ctx = PageHost.Start(out var state);
        var cut = ctx.Page(typeof(Ventilation));

        var field = cut.FindAll(".mud-input-control").Last(e => e.TextContent.Contains(ctx.Text("FIELD_VENT_HR_EFF"))).QuerySelector("input")!;
        field.Change("5");
        // The value 5 is clamped to 1 only on blur. A single undo restores the sample's 0.85, so
        // the correction does not form a second step.
        field.Blur();
        Assert.Equal(1, state.Model!.Ventilations[0].HeatRecoveryEff);
        cut.Undo();
        Assert.Equal(0.85, state.Model!.Ventilations[0].HeatRecoveryEff);
    }

    [Fact]
    public async Task Compare_page_compares_the_model_with_an_input_book_and_takes_a_value_from_it()
    {
        await using var ctx = PageHost.Start(out var state);
        var cut = ctx.Page(typeof(Compare));

        // E7 holds 0.5, which differs from the model's qvm of 0.3.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Book(("B7", "Hele huset"), ("C7", 150), ("E7", 0.5)), "bog.xlsx"));
        // The model tab, then its compare button once the book is read (it has no click handler before).
        cut.Click(ctx, "BTN_COMPARE_MODEL");
        // Retried until the click succeeds, that is, until reading the book has given the button
        // its handler.
        cut.WaitForAssertion(() => cut.Click(ctx, "BTN_COMPARE_MODEL"));
        // Only diff rows carry a button, and the only diff here is qvm.
        var row = cut.WaitForElement("tr:has(button)");
        Assert.Contains("qvm", row.TextContent);
        // The row's button applies the book's value to the model.
        row.QuerySelector("button")!.Click();
        Assert.Equal(0.5, state.Model!.Ventilations[0].MechVentFlow);
    }

    // An input book with the given cells on its ventilation sheet.
    private static byte[] Book(params (string Cell, XLCellValue Value)[] cells)
    {
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet("Vent");
        foreach (var (cell, value) in cells) sheet.Cell(cell).Value = value;
        using var ms = new MemoryStream();
        book.SaveAs(ms);
        return ms.ToArray();
    }
}
