namespace DXLibrary.Envir;

/// <summary>
/// A device resource the manager tracks in <see cref="DXManager.DXObjects"/> and releases once
/// <see cref="ExpireTime"/> has passed.
/// </summary>
public interface IDXObject
{
    bool TextureValid { get; }
    DateTime ExpireTime { get; }

    /// <summary>
    /// Releases the resource and removes it from the manager's list.
    /// </summary>
    void Resource_Dispose();
}
