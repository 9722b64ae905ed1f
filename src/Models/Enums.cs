namespace Calvirel.BrabeLor.Models
{
    /// <summary>
    /// Kind of a library, a library entry or a movie element.
    /// Stored by name in the library files.
    /// </summary>
    public enum LibraryName
    {
        None,
        Clips,
        Graphics,
        Movies,
        Music,
        Photos,
        SFX,
        TLClips,
        TLGraphics,
        TLMusic,
        TLPhotos,
        TLSFX,
        TLTransitionGeneric,
        TransitionGeneric,
        Title,
        TLTitle,
        Credit,
        TLCredit,
        TITLE_CLIP,
        CREDIT_CLIP,
        INTRO_CLIP,
        OUTRO_CLIP,
        PHOTO,
        CLIP,
        IntroLibrary,
        CREDIT,
        ClipMedia,
        Photo,
        Outro,
        BarbieTransition,
        ClipMusic,
        ThemeMusic,
        Graphic
    }

    /// <summary>
    /// Where a library item comes from. Stored as int.
    /// </summary>
    public enum SourceType
    {
        Internal
    }

    /// <summary>
    /// Role of a text area.
    /// </summary>
    public enum TextAreaType
    {
        Content,
        Title,
        Director
    }

    /// <summary>
    /// How a title or graphic supports text. Stored as int.
    /// </summary>
    public enum TextSupportType
    {
        NotSupport = 0,
        Separated
    }

    /// <summary>
    /// Where a graphic stands on the timeline. Stored as int.
    /// </summary>
    public enum GraphicLocation
    {
        Continue
    }

    /// <summary>
    /// Fading of a sound. Stored as int.
    /// </summary>
    public enum SoundFadeInOut
    {
        None,
        FadeIn,
        FadeOut,
        FadeInOut
    }
}
