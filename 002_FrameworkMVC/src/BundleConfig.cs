/*
 * Registers the application's script and style bundles with System.Web.Optimization, so each
 * virtual URL stands for an ordered list of files that is served as one response. RegisterBundles
 * only adds to the collection it receives and reads no other state. Files inside a bundle are
 * joined in the order they are listed, so a library must come before the plugins that use it. Some
 * bundles clear their transforms so their script is served without minification. The two combined
 * bundles at the end repeat files from the smaller bundles, so a page can load one large bundle
 * instead of several.
 */
#region

using System.Web.Optimization;

#endregion

namespace FrameworkMVC
{
	public static class BundleConfig
	{
		// Para obter mais informações de agrupamento, visite http://go.microsoft.com/fwlink/?LinkId=254725
		public static void RegisterBundles ( BundleCollection bundles )
		{
			// jQuery is pinned to an exact file name here rather than the {version} token used on
			// the next line, so moving to another jQuery file means editing this path.
			bundles.Add ( new ScriptBundle ( "~/bundles/jquery" ).Include ( "~/Scripts/jquery-1.8.3.js" ) );
			// The {version} token matches the version number in the file name, so the file can be
			// replaced by a newer-numbered one without changing this line.
			bundles.Add ( new ScriptBundle ( "~/bundles/jqueryui" ).Include ( "~/Scripts/jquery-ui-{version}.js" ) );
			// The trailing "*" makes each pattern pull in every script whose name starts with that
			// prefix, rather than one named file.
			bundles.Add ( new ScriptBundle ( "~/bundles/jqueryval" ).Include ( "~/Scripts/jquery.unobtrusive*",
			                                                                   "~/Scripts/jquery.validate*" ) );

			// Use a versão em desenvolvimento do Modernizr para desenvolver e aprender. Em seguida, quando estiver pronto
			// para a produção, use a ferramenta de build em http://modernizr.com para escolher somente os testes necessários.
			bundles.Add ( new ScriptBundle ( "~/bundles/modernizr" ).Include ( "~/Scripts/modernizr-*" ) );

			// A separate bundle with a second, minified jQuery file plus knockout and modernizr,
			// joined in the listed order.
			bundles.Add ( new ScriptBundle ( "~/bundles/jqueryrel" ).Include ( "~/Scripts/jquery-1.11.2.min.js",
			                                                                   "~/Scripts/knockout-3.3.0.js",
			                                                                   "~/Scripts/modernizr.js" ) );

			bundles.Add ( new ScriptBundle ( "~/bundles/ace" ).Include ( "~/Scripts/ace/ace.js" ) );

			bundles.Add ( new ScriptBundle ( "~/bundles/contextMenu" ).Include ( "~/Scripts/rib/jquery.contextMenu.js" ) );

			bundles.Add ( new ScriptBundle ( "~/bundles/tokeninput" ).Include ( "~/Scripts/jquery.tokeninput.js" ) );

			bundles.Add ( new ScriptBundle ( "~/bundles/fastclick" ).Include ( "~/Scripts/fastclick.js" ) );

			bundles.Add ( new ScriptBundle ( "~/bundles/tinymce" ).Include ( "~/Scripts/tinymce/js/tinymce/tinymce.min.js" ) );
			
			 // jqx-all.js is listed before gettheme.js so the widget library is already defined
			 // when the theme script runs.
			 bundles.Add ( new ScriptBundle ( "~/bundles/scripts/jqwidgets" ).Include (
             "~/Scripts/jqwidgets/jqx-all.js",
			  "~/Scripts/jqwidgets/gettheme.js" ) );

			 // The pt-BR culture file is listed after globalize.js, which it depends on.
			 bundles.Add ( new ScriptBundle ( "~/bundles/scripts/jqwidgets/globalization" ).Include (
			 "~/Scripts/jqwidgets/globalization/globalize.js" ,
			 "~/Scripts/jqwidgets/globalization/globalize.culture.pt-BR.js")) ;

			// Clearing Transforms removes the bundle's default JavaScript minifier, so utils.js is
			// sent as written, even when bundles are optimized.
			var bundleUtils = new ScriptBundle ( "~/bundles/scripts/utils" ).Include ( "~/Scripts/shared/utils.js" );
			bundleUtils.Transforms.Clear ( );
			bundles.Add ( bundleUtils );

			// The same pattern as the utils bundle: one shared script per bundle, with
			// minification turned off.
			var bundle = new ScriptBundle ( "~/bundles/utilsFormulario" ).Include ( "~/Scripts/shared/utilsFormulario.js" );
			bundle.Transforms.Clear ( );
			bundles.Add ( bundle );

			var bundle2 = new ScriptBundle ( "~/bundles/utilsConsulta" ).Include ( "~/Scripts/shared/utilsConsulta.js" );
			bundle2.Transforms.Clear ( );
			bundles.Add ( bundle2 );

			var bundle3 = new ScriptBundle ( "~/bundles/formulario" ).Include ( "~/Scripts/shared/formulario.js" );
			bundle3.Transforms.Clear ( );
			bundles.Add ( bundle3 );


			var bundle4 = new ScriptBundle ( "~/bundles/formularioSimples" ).Include ( "~/Scripts/shared/formularioSimples.js" );
			bundle4.Transforms.Clear ( );
			bundles.Add ( bundle4 );

			var bundle5 = new ScriptBundle ( "~/bundles/formularioInLine" ).Include ( "~/Scripts/shared/formularioInLine.js" );
			bundle5.Transforms.Clear ( );
			bundles.Add ( bundle5 );

			// The masks script also skips minification.
			var bundle6 = new ScriptBundle ( "~/bundles/scripts/mascaras" )
				.Include ( "~/Scripts/shared/mascaras.js" );
			bundle6.Transforms.Clear ( );
			bundles.Add ( bundle6 );

			// Unlike the shared scripts above, metodosServer.js keeps the default minify transform
			// because Transforms is not cleared.
			bundles.Add ( new ScriptBundle ( "~/bundles/scripts/metodosServer" ).Include ( "~/Scripts/shared/metodosServer.js" ) );

			// This bundle does not include jQuery itself, so a page must load a jQuery bundle
			// first; jquery-ui-1.9.1 comes before the timepicker add-on that extends it.
			bundles.Add ( new ScriptBundle ( "~/bundles/scripts" ).Include ( "~/Scripts/bowser.min.js",
																            "~/Scripts/jquery-ui-1.9.1.js",
			                                                                "~/Scripts/jquery-ui-timepicker-addon.js",
																			"~/Scripts/jquery.mask.js",
																			 "~/Scripts/jquery.multiselect.js",
																			  "~/Scripts/jquery.form.js",
			                                                                 "~/Scripts/jquery.balloon.min.js",
			                                                                 "~/Scripts/jquery.slimscroll.min.js",
			                                                                 "~/Scripts/sticky.full.js" ) );


			// Style sheets for the jqwidgets themes and the third-party libraries, joined in
			// order, so a later sheet wins over an earlier one when rules conflict.
			bundles.Add ( new StyleBundle ( "~/Content/css" ).Include ( "~/Scripts/jqwidgets/styles/jqx.base.css",
				"~/Scripts/jqwidgets/styles/jqx.fresh.css",
				"~/Scripts/jqwidgets/styles/gridrsys.css",
				"~/css/lib/sticky.full.css",
			                                                            "~/css/lib/jquery-ui.css",
			                                                            "~/css/lib/jquery-ui-timepicker-addon.css",
			                                                            "~/css/lib/jquery.multiselect.css" ) );


			// The token-input themes, kept as a bundle separate from the main library CSS.
			bundles.Add ( new StyleBundle ( "~/bundles/css/lib" ).Include ( "~/css/lib/token-input.css",
																	        "~/css/lib/token-input-facebook.css",
																	        "~/css/lib/token-input-mac.css" ) );


			// reset.css comes first so every later site sheet builds on the reset defaults rather
			// than being undone by them.
			bundles.Add ( new StyleBundle ( "~/bundles/css/site" ).Include ( "~/css/site/reset.css",
																			 "~/css/site/grid.css",
																			 "~/css/site/style.css",
																			 "~/css/site/app.css",
																			 "~/css/site/nav-menus.css",
			                                                                 "~/css/site/lists.css" ) );

				// The menu style sheet stands alone so only pages that need the menu request it.
				bundles.Add ( new StyleBundle ( "~/bundles/css/menu" ).Include (
			  "~/css/site/menu.css"
			  ) );

			  bundles.Add ( new StyleBundle ( "~/bundles/css/rib/contextMenu" ).Include (
			 "~/css/rib/jquery.contextMenu.css"
			 ) );
			  // A script bundle registered among the style bundles; position in this method does
			  // not affect it, since each bundle is looked up by its own path.
			  bundles.Add ( new ScriptBundle ( "~/bundles/scripts/stepprogress" ).Include (
						"~/Scripts/shared/step-progress.js"
						) );

			// The site sheets of ~/bundles/css/site followed by the library sheets of
			// ~/Content/css, in the same order, so a change to either list should be copied here
			// to keep the combined output the same.
			bundles.Add ( new StyleBundle ( "~/bundles/css/sitecsslib" ).Include (
			                                                               "~/css/site/reset.css",
			                                                               "~/css/site/grid.css",
			                                                               "~/css/site/style.css",
																		   "~/css/site/app.css",
			                                                               "~/css/site/nav-menus.css",
																		   "~/css/site/lists.css",
																		    "~/Scripts/jqwidgets/styles/jqx.base.css",
																			"~/Scripts/jqwidgets/styles/jqx.fresh.css",
			                                                                "~/Scripts/jqwidgets/styles/gridrsys.css",
																		   "~/css/lib/sticky.full.css",
			                                                               "~/css/lib/jquery-ui.css",
			                                                               "~/css/lib/jquery-ui-timepicker-addon.css",
			                                                               "~/css/lib/jquery.multiselect.css" ) );

			// One bundle with jQuery, the plugins of ~/bundles/scripts, jqwidgets with its pt-BR
			// globalization, and several shared scripts; because Transforms is not cleared,
			// utils.js, utilsFormulario.js and formulario.js are minified here, while their own
			// bundles serve them unminified.
			bundles.Add ( new ScriptBundle ( "~/bundles/scripts/scriptsall" ).Include ( "~/Scripts/jquery-1.8.3.js",
																						"~/Scripts/bowser.min.js",
			                                                                            "~/Scripts/jquery-ui-1.9.1.js",
			                                                                            "~/Scripts/jquery-ui-timepicker-addon.js",
																						"~/Scripts/jquery.mask.js",
																						"~/Scripts/jquery.multiselect.js",
																						"~/Scripts/jquery.form.js",
			                                                                            "~/Scripts/jquery.balloon.min.js",
			                                                                            "~/Scripts/jquery.slimscroll.min.js",
			                                                                            "~/Scripts/sticky.full.js",
																						"~/Scripts/jqwidgets/jqx-all.js" ,
			  											"~/Scripts/jqwidgets/gettheme.js" ,
			                                                                            "~/Scripts/jqwidgets/globalization/globalize.js",
			"~/Scripts/jqwidgets/globalization/globalize.culture.pt-BR.js",
																						"~/Scripts/shared/utils.js",
																						"~/Scripts/shared/metodosServer.js",
																						 "~/Scripts/shared/utilsFormulario.js",
																						 "~/Scripts/shared/formulario.js",
																						 "~/Scripts/fastclick.js") );
		}
	}
}
