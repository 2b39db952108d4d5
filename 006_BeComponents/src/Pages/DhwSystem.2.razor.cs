#pragma warning disable IDE1006

using BeCalc;
using BeCalc.Resources;
using BeCalc.Serializers;
using BeComposite;
using BeComponents.Components;
using BeComponents.Dialogs;
using BeCompute;
using FenbeVan;
using FenbeVan.Link;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeDoc;
using BeDoc.Dependencies.Documentation;
using BeDoc.Dependencies.Texts;
using BuildHelp.Doc.Build;
using BuildHelp.Doc.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using MudBlazor;
using FenbeVan.BeRad156Json;
using Microsoft.AspNetCore.Components.Web;
using DhwTank = FenbeVan.Model.DhwTank;
using System.Text.Json;
using BeCompute.Dhw;
using FenbeVan.Dhw;
using ClosedXML.Excel;

namespace BeComponents.Pages;

public partial class DhwSystem : BePageBase
{
}
