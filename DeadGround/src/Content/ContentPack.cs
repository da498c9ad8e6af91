/*
 * Builds the shipped content once from an embedded JSON resource: the bytes are read whole,
 * hashed, then deserialized into a private file record whose lists become catalogues searchable by
 * id. The hash covers the exact bytes, so any edit to the file, even whitespace, changes
 * ContentPack.Hash.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using DeadGround.Run;

namespace DeadGround.Content;

/// <summary>
/// Everything a run is built from. Hash identifies the content a RunResult was played with.
/// </summary>
public sealed record ContentPack(
    SimConfig Config,
    Catalogue<UpgradeDef> Upgrades,
    ProgressionDef Progression,
    Catalogue<EnemyDef> Enemies,
    DirectorDef Director,
    ulong Hash,
    Catalogue<WeaponDef> Weapons,
    Catalogue<ArenaDef> Arenas,
    BossCatalogue Bosses)
{
    /// <summary>The content the game ships with, read once from the embedded content/shipped.json.</summary>
    public static ContentPack Shipped { get; } = Load();

    private static ContentPack Load()
    {
        using Stream stream = typeof(ContentPack).Assembly.GetManifestResourceStream("shipped.json")!;
        // The resource is copied into memory first so the same bytes feed both the hash and the
        // deserializer.
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        byte[] bytes = memory.ToArray();

        // 64-bit FNV-1a over the file's bytes.
        ulong hash = 14695981039346656037UL;
        foreach (byte b in bytes) hash = (hash ^ b) * 1099511628211UL;

        // Web defaults match camelCase property names without regard to case, and the enum
        // converter reads rarities and categories by name rather than by number.
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        ShippedFile file = JsonSerializer.Deserialize<ShippedFile>(bytes, options)!;
        // SimConfig is not read from the file; every pack built here uses the default.
        return new ContentPack(
            SimConfig.Default,
            new Catalogue<UpgradeDef>(file.Upgrades, d => d.Id),
            file.Progression,
            new Catalogue<EnemyDef>(file.Enemies, d => d.Id),
            file.Director,
            hash,
            new Catalogue<WeaponDef>(file.Weapons, d => d.Id),
            new Catalogue<ArenaDef>(file.Arenas, d => d.Id),
            new BossCatalogue(file.Bosses));
    }

    private sealed record ShippedFile(
        List<UpgradeDef> Upgrades,
        ProgressionDef Progression,
        List<EnemyDef> Enemies,
        DirectorDef Director,
        List<WeaponDef> Weapons,
        List<ArenaDef> Arenas,
        List<BossDef> Bosses);
}
