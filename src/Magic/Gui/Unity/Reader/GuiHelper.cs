/*
 * Shared IMGUI helpers: a cached outline box style, copies of named styles, control lookup on a
 * State, font style conversion, font and texture loading, and color and scale-grid parsing. Font
 * loading builds a static list of font files on first use, then picks the largest stored size not
 * above the request. Texture loading reduces a source string to a path, optionally copying its
 * key='value' settings into a caller dictionary that the scale-grid methods later read. Plain
 * texture paths are tried under each theme folder in turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Magic.Gui.Unity.Controls;
using System.Text.RegularExpressions;
using AppCore;
using Audio;
using AdLoading;


namespace Magic.Gui.Unity.Reader
{
	public static class GuiHelper
	{
        public const string DefaultFontName = "Ubuntu";

		/// <summary>
		/// Built once and shared by every caller of GetWhiteBoxStyle, so changes made to the
		/// returned style affect all users.
		/// </summary>
		private static UnityEngine.GUIStyle _emptyStyle;

		/// <summary>
		/// With a one-pixel border on every side, the white edge pixels of the 3x3 texture are not
		/// stretched while the clear center is, so boxes draw as a white one-pixel frame with a
		/// transparent interior.
		/// </summary>
		public static UnityEngine.GUIStyle GetWhiteBoxStyle()
		{
			if( _emptyStyle == null )
			{
				_emptyStyle = new UnityEngine.GUIStyle();
				_emptyStyle.normal.background = 
					CreateSolidTexture( UnityEngine.Color.white );
				_emptyStyle.border.left = _emptyStyle.border.right = 1;
				_emptyStyle.border.top = _emptyStyle.border.bottom = 1;
			}
			return _emptyStyle;
		}

        public static UnityEngine.GUIStyle GetStyle(string styleName)
        {
            // A missing style is logged, but the copy below is still attempted.
            UnityEngine.GUIStyle originalStyle = AppHost.Get().Pc.FindStyle(styleName);

            if (originalStyle == null)
            {
                GameLog.LogWarning(LogCat.GUI, "GuiHelper: failed to get style '" + styleName + "'", null);
            }
			// Returns a copy so callers can change it without altering the shared style found by
			// name.
			return new UnityEngine.GUIStyle(originalStyle);
        }
		public static TType FindControl< TType >( string id, State state) where TType : Control
		{
			TType result = null;
            // GetFields() with no flags sees only public fields, and the name must match id
            // exactly, case included.
            System.Reflection.FieldInfo fieldInfo = state.GetType().GetFields().Where( f => f.Name.Equals( id ) ).FirstOrDefault();   
			// A matching field wins even when its value is null; the layout is then not searched
			// and the warning below is logged.
			if( fieldInfo != null )
			{
				result = ((TType) fieldInfo.GetValue( state ));
			}
			else
			{
				// Fallback: the first control of type TType in the state's layout tree whose Id
				// equals id.
				Control control = state.GetLayout();
				if( control != null )
					result = control.GetAllControlsByType<TType>().Where( c => c.Id == id ).FirstOrDefault();
			}
			if( result == null )
				GameLog.LogWarning( String.Format( "{0} '{1}' in state '{2}' does not exist. Please fix RunCheck.cs!", typeof(TType).Name, id, state.GetType().Name ), null );  
 
			return result;
		}

        /// <summary>
        /// Creates a simple texture containing a solid color.
        /// </summary>
		public static UnityEngine.Texture2D CreateSolidTexture( UnityEngine.Color c )
		{
			// The center pixel is clear so that the nine-slice border in GetWhiteBoxStyle leaves
			// the interior transparent.
			Texture2D texture = new Texture2D( 3, 3, TextureFormat.ARGB32, false );
			texture.SetPixels(new Color[] {c, c, c,
										  c, Color.clear, c,
                                          c, c, c});
			texture.filterMode = FilterMode.Point;
			// The second argument to Apply drops the CPU-side pixel copy, so this texture cannot
			// be read or edited later.
			texture.Apply(false, true);
			return texture;
		}

        public static FontStyle ToFontStyle(string normalBold, string normalItalic)
        {
            // Any value other than "normal" counts as set, e.g. ("bold", "normal") gives Bold and
            // ("x", "italic") gives BoldAndItalic.
            return normalBold == "normal"
                ? normalItalic == "normal" ? FontStyle.Normal : FontStyle.Italic
                : normalItalic == "normal" ? FontStyle.Bold : FontStyle.BoldAndItalic;
        }

        public static void FontStyleToStrings(FontStyle fontStyle, out string normalBold, out string normalItalic)
        {
            // Inverse of ToFontStyle: Bold gives ("bold", "normal") and BoldAndItalic gives
            // ("bold", "italic").
            normalBold = fontStyle == FontStyle.Normal || fontStyle == FontStyle.Italic ? "normal" : "bold";
            normalItalic = fontStyle == FontStyle.Normal || fontStyle == FontStyle.Bold ? "normal" : "italic";
        }

        public static Font LoadFontFile(State s, string name)
        {
            return b.TextureLoader.Load(s, "Fonts/" + name + ".ttf") as Font;
        }

        public static Font LoadFontBySize(State state, string name, int size, string normalBold, string normalItalic)
        {
            int assetSize;

            return LoadFontBySizeWithFallback(state, name, size, normalBold, normalItalic, out assetSize);
        }

        private struct FontAsset
        {
            public string FamilyName;
            public int Size;
            public string Style;
        }

        /// <summary>
        /// Null until the first LoadFontBySizeWithFallback call fills it; it is never rebuilt
        /// afterwards.
        /// </summary>
        static System.Collections.Generic.List< FontAsset > _fontAssetCache = null;

        static System.Text.RegularExpressions.Match ParseFontAsset( string filePath )
        {
            // Splits a file name into family, size and style, e.g. ".../Ubuntu14Bold.ttf" gives
            // "Ubuntu", "14", "Bold"; the family may contain letters only.
            return System.Text.RegularExpressions.Regex.Match( filePath, @"/([a-zA-Z]+)([\d]+)([\D]+).ttf$" );
        }

        static bool IsValidAssetMatch(System.Text.RegularExpressions.Match match)
        {
            return match.Success;
        }

        public static Font LoadFontBySizeWithFallback(State state, string name, int size, string normalBold, string normalItalic, out int assetSize)
        {
            // If the listing fails, the cache stays empty but non-null, so the listing is not
            // retried and every later lookup returns null.
            if( _fontAssetCache == null )
            {
                _fontAssetCache = new List<FontAsset>();

                const string FONTS_DIR = "Fonts";
                string[] assets = State.GetState<b.TextureLoader>().ListResourceFiles(FONTS_DIR, true);
                if (assets == null)
                    GameLog.Print("GuiHelper.LoadFont: failed to get bundle content " + FONTS_DIR);
                else
                {
                    foreach( System.Text.RegularExpressions.Match match in assets.Select(ParseFontAsset).Where(IsValidAssetMatch) )
                    {
                        FontAsset asset = new FontAsset()
                        {
                            FamilyName = match.Groups[1].Value,
                            Size = Convert.ToInt32(match.Groups[2].Value),
                            Style = match.Groups[3].Value
                        };
                        _fontAssetCache.Add(asset);
                    }
                }
            }

			// The style text must equal a FontStyle name ("Normal", "Bold", "Italic",
			// "BoldAndItalic") to match the third regex group.
			string style = GuiHelper.ToFontStyle( normalBold, normalItalic ).ToString();

            int foundSize = -1;

            // Keeps the largest size not above the request: with files of sizes 12, 16 and 20, a
            // request for 18 finds 16, while a request for 10 finds nothing.
            foreach( FontAsset fontAsset in _fontAssetCache)
            {
                if (fontAsset.FamilyName == name && fontAsset.Style == style)
                    if( fontAsset.Size <= size && fontAsset.Size > foundSize )
                        foundSize = fontAsset.Size;
            }
            
            // Stays -1 when nothing matched, so callers can tell a missing font from a smaller
            // substitute.
            assetSize = foundSize;

            if (foundSize != -1)
            {
                if (foundSize != size)
                    GameLog.Log(LogCat.GUI, string.Format("GuiHelper.LoadFont: failed to get target font size {0}, using {1} instead", size, foundSize), null);
                // Rebuilds the file name in the same family-size-style form the regex parsed.
                return b.TextureLoader.Load(state, "Fonts/" + name + foundSize + style + ".ttf") as Font;
            }
            else
            {
                if( !GameLog.IsBatchMode() && !GameLog.Ou )
                    GameLog.LogWarning("GuiHelper.LoadFont: failed to load font (" + name + size + GuiHelper.ToFontStyle(normalBold, normalItalic) + ".ttf)", null);
                // The warning names the requested size, since no size was found.
                return null;
            }
        }

		// Same as LoadTextureWithParams( packer, source, null ), see below.
		public static Texture2D LoadTexture( State packer, string source )
		{
			return LoadTextureWithParams( packer, source, null );
		}

		/// <summary>
        /// Loads the texture.
        /// </summary>
        /// <returns>The texture, or null if it could not be loaded.</returns>
        /// <param name="source">Source. If null or empty, null is returned.</param>
        /// <param name='textureSettings'>Contains texture settings like scale grid or mapped size.</param>
        public static Texture2D LoadTextureWithParams(State s, string source, Dictionary< string, string > textureSettings)
        {
            if (string.IsNullOrEmpty(source))
                return null;

            // Leading '@' characters and surrounding whitespace are removed, e.g.
            // "@Embed(source='ui/btn.png')" becomes "Embed(source='ui/btn.png')".
            source = source.TrimStart( new char[] { '@' } ).Trim();

            Texture2D texture = null;

            // Strings not starting with "Embed(" are treated as a plain path.
            if(!source.StartsWith( "Embed(" ))
                texture = LoadSimpleTexture( s, source );
            else if( textureSettings == null )
            {
                    // Only the source value is used here; it may contain only word characters, '/'
                    // and '.'.
                    Match match = Regex.Match( source, @"source='([\w/\.]+)'" );
                    texture = LoadSimpleTexture( s, match.Groups[1].Value );
            }
            else
            {
                // Every key='value' pair is written into the caller's dictionary, overwriting keys
                // that are already present, e.g. scaleGridTop='4' stores "scaleGridTop" -> "4".
                IEnumerable< Match > matches = Regex.Matches( source, @"(\w+)='([^']+)'" ).Cast<Match>();
                foreach( GroupCollection group in matches.Select( match => match.Groups ) )
                    textureSettings[ group[1].Value ] = group[2].Value;

                // If no source key is present, source becomes null and no texture is loaded.
                if( textureSettings.TryGetValue( "source", out source ) )
                    texture = LoadSimpleTexture( s, source );
            }

			if (texture == null)
				GameLog.LogWarning(LogCat.GUI, String.Format("Failed to load texture '{0}'", source), null);
            return texture;
        }

        public static Color ParseHexColor( string hexColor )
        {
            Color color = new Color();
            // Accepts #RRGGBB or #RRGGBBAA; the empty alternative in the last group makes alpha
            // optional.
            Match colorMatch = Regex.Match( hexColor, @"^#(\w{2})(\w{2})(\w{2})(|\w{2})$" );
            if( !string.IsNullOrEmpty( colorMatch.Value ) )
            {
                // Each pair becomes a 0..1 channel, e.g. "#FF8000" gives r = 1, g = 128/255 ≈
                // 0.502, b = 0 and a = 1.
                color.r = int.Parse( colorMatch.Groups[1].Value, System.Globalization.NumberStyles.HexNumber ) / 255.0f;
                color.g = int.Parse( colorMatch.Groups[2].Value, System.Globalization.NumberStyles.HexNumber ) / 255.0f;
                color.b = int.Parse( colorMatch.Groups[3].Value, System.Globalization.NumberStyles.HexNumber ) / 255.0f;
                color.a = string.IsNullOrEmpty( colorMatch.Groups[4].Value )
                             ? 1.0f : int.Parse( colorMatch.Groups[4].Value, System.Globalization.NumberStyles.HexNumber ) / 255.0f;
            }
            else
            {
                // Not a hex form, so the string is looked up as a name with exact-case matching;
                // when the lookup fails, TryGetValue leaves color at its default with all channels
                // zero.
                if( !NamedColors.TryGetValue( hexColor, out color ) )
                    GameLog.LogWarning( LogCat.GUI, "invalid color format detected: " + hexColor, null );
            }
            return color;
        }

        public static Dictionary<string, Color> NamedColors = new Dictionary<string, Color>
    {
        { "black" , new Color(0.000000f, 0.000000f, 0.000000f) },
        { "gray" , new Color(0.500000f, 0.500000f, 0.500000f) },
        { "maroon" , new Color(0.500000f, 0.000000f, 0.000000f) },
        { "red" , new Color(1.000000f, 0.000000f, 0.000000f) },
        { "green" , new Color(0.000000f, 0.500000f, 0.000000f) },
        { "lime" , new Color(0.000000f, 1.000000f, 0.000000f) },
        { "olive" , new Color(0.500000f, 0.500000f, 0.000000f) },
        { "yellow" , new Color(1.000000f, 1.000000f, 0.000000f) },
        { "navy" , new Color(0.000000f, 0.000000f, 0.500000f) },
        { "blue" , new Color(0.000000f, 0.000000f, 1.000000f) },
        { "purple" , new Color(0.500000f, 0.000000f, 0.500000f) },
        { "fuchsia" , new Color(1.000000f, 0.000000f, 1.000000f) },
        { "teal" , new Color(0.000000f, 0.500000f, 0.500000f) },
        { "aqua" , new Color(0.000000f, 1.000000f, 1.000000f) },
        { "silver" , new Color(0.750000f, 0.750000f, 0.750000f) },
        { "white" , new Color(1.000000f, 1.000000f, 1.000000f) },
        };

        /// <summary>
        /// Null or empty input returns defaultColor without logging; anything else goes through
        /// ParseHexColor.
        /// </summary>
        public static Color ParseColorOrDefault( string hexColor, Color defaultColor )
        {
            return string.IsNullOrEmpty( hexColor ) ? defaultColor : ParseHexColor( hexColor );
        }

        /// <summary>
        /// Top and left are taken as given, but bottom and right are stored as distances from the
        /// far edges, e.g. height 64 with scaleGridBottom 56 gives bottom 8. A missing key gives 0,
        /// and when either argument is null the ref values stay unchanged.
        /// </summary>
        public static void ReadScaleGridValues( Dictionary< string, string > textureSettings, Texture2D textureToApplyScale, ref int top, ref int left, ref int bottom, ref int right )
        {
            if( textureSettings != null && textureToApplyScale != null )
            {
                string expectedKeyValue;

                top    = textureSettings.TryGetValue( "scaleGridTop", out expectedKeyValue )    ? Convert.ToInt32( expectedKeyValue ) : 0;
                left   = textureSettings.TryGetValue( "scaleGridLeft", out expectedKeyValue )   ? Convert.ToInt32( expectedKeyValue ) : 0;
                bottom = textureSettings.TryGetValue( "scaleGridBottom", out expectedKeyValue ) ? textureToApplyScale.height - Convert.ToInt32( expectedKeyValue ) : 0;
                right  = textureSettings.TryGetValue( "scaleGridRight", out expectedKeyValue )  ? textureToApplyScale.width - Convert.ToInt32( expectedKeyValue ) : 0;
            }
        }

        /// <summary>
        /// Same conversion as ReadScaleGridValues, written into a RectOffset; nothing changes if
        /// any argument is null.
        /// </summary>
        public static void ApplyScaleGridToRectOffset( Dictionary< string, string > textureSettings, Texture2D textureToApplyScale, RectOffset rectOffsetToApplyScale )
        {
            if( textureSettings != null && textureToApplyScale != null && rectOffsetToApplyScale != null )
            {
                string expectedKeyValue;

                rectOffsetToApplyScale.top    = textureSettings.TryGetValue( "scaleGridTop", out expectedKeyValue )    ? Convert.ToInt32( expectedKeyValue ) : 0;
                rectOffsetToApplyScale.left   = textureSettings.TryGetValue( "scaleGridLeft", out expectedKeyValue )   ? Convert.ToInt32( expectedKeyValue ) : 0;
                rectOffsetToApplyScale.bottom = textureSettings.TryGetValue( "scaleGridBottom", out expectedKeyValue ) ? textureToApplyScale.height - Convert.ToInt32( expectedKeyValue ) : 0;
                rectOffsetToApplyScale.right  = textureSettings.TryGetValue( "scaleGridRight", out expectedKeyValue )  ? textureToApplyScale.width - Convert.ToInt32( expectedKeyValue ) : 0;
            }
        }

        static Texture2D LoadSimpleTexture( State state, string source )
        {
            // Backslashes become forward slashes so the source can be joined to a theme folder.
            source = source.Replace( '\\', '/' );
            Texture2D assetTexture = null;
            string[] themes = State.GetState<BundleCatalog>().GetThemes();
                // Tries each theme in order and stops at the first load that yields a Texture2D;
                // with no themes, or when no theme has the file, null is returned.
                for( int i = 0; assetTexture == null && i < themes.Length; assetTexture = b.TextureLoader.Load(state, themes[i] + "/" + source) as Texture2D, ++i ) {}

					return assetTexture;
        }
    }
}
