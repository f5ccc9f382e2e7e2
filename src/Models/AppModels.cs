/*
 * Declares the small enums for interface language, navigation tab, media kind and live stream
 * format.
 */
namespace GalriTo.Core.Models;

public enum AppLanguage { Arabic, English }
public enum AppTab { Home, Live, Movies, Series, Continue, Account, Settings, Search, MultiScreen, Detail, HiddenCategories, Downloads }
public enum MediaKind { Live, Movie, Series }
public enum LiveStreamFormat { Ts, M3U8 }
