using System;
using System.Threading.Tasks;
using Sellevan.Garsalin.ViewModels.Rest;

namespace Sellevan.Garsalin.Abstractions
{
    /// <summary>
    /// Speakers are addressed by a ushort index, 0 to 65535. The connections call is the only one
    /// without an index and carries its data as a string described as binary; the type itself
    /// doesn't check its format. Text fields read back as plain strings. Speaker type comes back as
    /// SpeakerType?, but preset type is exchanged as a string rather than one of the preset enums.
    /// Each field has its own call. Writing a whole speaker profile therefore takes nine setters:
    /// name, note, description, brand, family, model, application, type and preset type. Each
    /// returns its own Result?. If a later setter returns Failed or null, the earlier ones have
    /// already returned, and nothing in this interface rolls them back.
    /// </summary>
    public interface IAmplifierSpeakerApi
    {
        /// <summary>
        /// Gets the speakers connections as binary.
        /// </summary>
        /// <returns></returns>
        Task<string> GetSpeakersConnectionsAsync();

        /// <summary>
        /// Sets the speakers connections as binary.
        /// </summary>
        /// <param name="connections">The connections (as a binary format).</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersConnectionsAsync(string connections);

        /// <summary>
        /// Gets the name of the speakers.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersNameAsync(ushort speaker);

        /// <summary>
        /// Sets the name of the speakers.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersNameAsync(ushort speaker, string name);

        /// <summary>
        /// Gets the speakers note.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersNoteAsync(ushort speaker);

        /// <summary>
        /// Sets the speakers note.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="note">The note.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersNoteAsync(ushort speaker, string note);

        /// <summary>
        /// Gets the speakers description.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersDescriptionAsync(ushort speaker);

        /// <summary>
        /// Sets the speakers description.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersDescriptionAsync(ushort speaker, string description);

        /// <summary>
        /// Gets the name of the speakers brand.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersBrandNameAsync(ushort speaker);

        /// <summary>
        /// Sets the name of the speakers brand.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="brandName">Name of the brand.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersBrandNameAsync(ushort speaker, string brandName);

        /// <summary>
        /// Gets the name of the speakers family.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersFamilyNameAsync(ushort speaker);

        /// <summary>
        /// Sets the name of the speakers family.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="familyName">Name of the family.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersFamilyNameAsync(ushort speaker, string familyName);

        /// <summary>
        /// Gets the name of the speakers model.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersModelNameAsync(ushort speaker);

        /// <summary>
        /// Sets the name of the speakers model.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="modelName">Name of the model.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersModelNameAsync(ushort speaker, string modelName);

        /// <summary>
        /// Gets the speakers application.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersApplicationAsync(ushort speaker);

        /// <summary>
        /// Sets the speakers application.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="application">The application.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersApplicationAsync(ushort speaker, string application);

        /// <summary>
        /// Gets the type of the speakers.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<SpeakerType?> GetSpeakersTypeAsync(ushort speaker);

        /// <summary>
        /// Sets the type of the speakers.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersTypeAsync(ushort speaker, SpeakerType type);

        /// <summary>
        /// Gets the type of the speakers preset.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <returns></returns>
        Task<string> GetSpeakersPresetTypeAsync(ushort speaker);

        /// <summary>
        /// Sets the type of the speakers preset.
        /// </summary>
        /// <param name="speaker">The speaker.</param>
        /// <param name="presetType">Type of the preset.</param>
        /// <returns></returns>
        Task<Result?> SetSpeakersPresetTypeAsync(ushort speaker, string presetType);
    }
}
