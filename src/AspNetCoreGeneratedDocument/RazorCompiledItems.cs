// Registers the precompiled views of this folder with MVC under the paths that their Identifier
// metadata names, so that View("Index"), View("Sessions") and the others find them.
using Microsoft.AspNetCore.Razor.Hosting;

[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_Dashboard_Index), "mvc.1.0.view", "/TalneTor.Views/Views/Dashboard/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_Dashboard_Sessions), "mvc.1.0.view", "/TalneTor.Views/Views/Dashboard/Sessions.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_Dashboard_Settings), "mvc.1.0.view", "/TalneTor.Views/Views/Dashboard/Settings.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_Analytics_Goals), "mvc.1.0.view", "/TalneTor.Views/Views/Analytics/Goals.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_Analytics_Visitors), "mvc.1.0.view", "/TalneTor.Views/Views/Analytics/Visitors.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.TalneTor_Views_Views_LiveMap_Index), "mvc.1.0.view", "/TalneTor.Views/Views/LiveMap/Index.cshtml")]
