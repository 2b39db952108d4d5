using System.Text.Json;
using System.Text.Json.Serialization;
using BeComponents.Stammdaten;
using FenbeVan.Model;

namespace BeComponents.Services;
