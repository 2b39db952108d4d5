#pragma warning disable IDE1006

using BeCalc;
using BeComponents.Components;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeDoc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using MudBlazor;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using ClosedXML.Excel;

namespace BeComponents.Pages;

public partial class DhwSystem : BePageBase
{
}
