/*
 * Runs NativeCalculationService on a minimal BE26 model with one building and one ventilation
 * zone. It uses RunAsync with a Be05Model and RunXml with raw XML. The tests check a successful
 * run and its heated area, and the E001 diagnostic when no zone exists. They also check that empty
 * input throws, and that an answer bigger than the service's first buffer comes back complete.
 */
using System.Xml.Linq;
using Be26Native;
using FenbeVan.Model;

namespace Native.Tests;

public class NativeCalculationServiceTests
{
    readonly NativeCalculationService _service = new();

    // One building with a heated area and one ventilation zone.
    static string ModelXml(string name = "Testhus") => $"""
        <BE26>
          <BUILDING rid="#1"><id>{name}</id><ae>142.5</ae><has_ventilation>#2</has_ventilation></BUILDING>
          <VENTILATION rid="#2"><id>Hele huset</id><area>142.5</area></VENTILATION>
        </BE26>
        """;

    static Be05Model Model() => Be05Model.FromDocument(XDocument.Parse(ModelXml()));

    [Fact]
    public async Task RunAsync_returns_the_result_with_the_models_heated_area()
    {
        var model = Model();

        var result = await _service.RunAsync(model);

        // The service's error message is shown if the run fails.
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(model.Building!.HeatedArea, result.HeatedArea);
        Assert.Equal("Testhus", XDocument.Parse(result.KeyXml!).Root!.Attribute("model")!.Value);
    }

    [Fact]
    public async Task A_model_without_ventilation_is_stopped_by_diagnostic_E001()
    {
        var model = Model();
        // Removing the only zone leaves the building with no ventilation.
        model.RemoveVentilation(model.Ventilations[0]);

        var result = await _service.RunAsync(model);

        Assert.False(result.Success);
        Assert.Equal("E001", result.DiagnosticCode);
    }

    [Fact]
    public void RunXml_rejects_empty_input() =>
        Assert.Throws<ArgumentException>(() => _service.RunXml(""));

    [Fact]
    public void An_answer_larger_than_the_first_buffer_comes_back_whole()
    {
        // The 100,000-character name makes the answer large, and it must come back intact.
        var name = new string('x', 100_000);

        var result = _service.RunXml(ModelXml(name));

        Assert.Equal(name, XDocument.Parse(result.ResXml!).Root!.Attribute("model")!.Value);
    }
}
