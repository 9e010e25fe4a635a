// The editor's part, as short as it can be: serves one template and its skin models, then runs
// every job of the population module and prints what each gives.
using System;
using System.Collections.Generic;
using System.Linq;
using AnimalEditor.Common;
using AnimalEditor.Population;
using Formation;
using UnityEngine;

// The in-memory manager every loader below reads from; Skin and the deer template register their
// objects in it by guid.
var assets = new MemoryAssetManager();
// Two textures shared by every skin option; a TextureData with Index i shows textures[i], so
// option 0 prints "plain" and option 1 prints "spotted".
var textures = new[] { new Texture { name = "plain" }, new Texture { name = "spotted" } };
// Builds one skin option and registers a GameObject under its guid, so ChangeSkin can load it. The
// skin gets one material slot with two options. Option i has colour (0.5*i, 0.4, 0.2, 1), texture
// index i and gloss 0.3*i. So option 0 is (0, 0.4, 0.2, 1)/plain/0.00 and option 1 is (0.5, 0.4,
// 0.2, 1)/spotted/0.30.
SkinData Skin(string guid)
{
    assets.Assets[guid] = new GameObject(guid);
    var material = new MaterialData();
    for (int i = 0; i < 2; i++)
    {
        material.Options.Add(new MaterialOptionData
        {
            ColorList   = { new ColorData { Name = "_Color", Color = new Color(0.5f * i, 0.4f, 0.2f, 1) } },
            TextureList = { new TextureData { Name = "_MainTex", Index = i, Options = textures } },
            FloatList   = { new FloatData { Name = "_Gloss", Value = 0.3f * i } }
        });
    }

    // MaterialSet holds exactly one slot, and its Index is left at 0; Print reads MaterialSet[0]
    // of each part.
    return new SkinData { SkinModelGuid = guid, MaterialSet = { material } };
}

// Stored under "deer", the guid resourceCfg names, so loading the resource finds this template.
// Both parts start at CurrentIndex 0, which is body_a and head_a. AdjustDataList keeps the order
// leg, neck, and index 1 read at the end is neck.
assets.Assets["deer"] = new AnimalConfig
{
    SkinPartList    = { new SkinPartData { Name = "body", Options = new[] { Skin("body_a"), Skin("body_b") } },
                        new SkinPartData { Name = "head", Options = new[] { Skin("head_a"), Skin("head_b") } } },
    AdjustDataList  = new[] { new AdjustData { AdjustName = "leg", Rate = 1 }, new AdjustData { AdjustName = "neck", Rate = 1 } },
    AnimationConfig = new AnimationConfig { DefaultState = "idle" }
};
// The decal names "spot" and "stripe" match the Values of the decal modify info in coat.
var decals = new DecalResource { DecalList = { new DecalInfo { Name = "spot" }, new DecalInfo { Name = "stripe" } } };
var resourceCfg = new AnimalResourceConfig { guid = "deer", decalPartResourceList = { new DecalPartResource { decalResourceList = { decals } } } };

// Turns each (name, weight, infos) tuple into a PopulationFeatureInfo, with the weight stored as
// Count and the infos copied into a new list.
PopulationFeatureInfoGroup Group(FeatureCategoryType type, params (string name, int weight, PopulationModifyInfo[] infos)[] features)
{
    var group = new PopulationFeatureInfoGroup { Type = type };
    group.AddRange(features.Select(f => new PopulationFeatureInfo { Feature = new PopulationFeature { Name = f.name, Infos = f.infos.ToList() }, Count = f.weight }));
    return group;
}

// Lays count slots along x at spacing step, with z alternating 0 and 1 by index parity. For
// example, Info(6, 2) gives x = 0, 2, 4, 6, 8, 10 with z = 0, 1, 0, 1, 0, 1, under the name
// "line2".
PopulationInfo Info(int count, float step, params PopulationFeatureInfoGroup[] groups)
{
    var formation = new CustomFormation { Name = $"line{step}", Positions = Enumerable.Range(0, count).Select(i => new Vector3(i * step, 0, i % 2)).ToList() };
    return new PopulationInfo { CategoryInfoGroups = groups, Formation = formation };
}

// For each animal it prints its tags and the current skin guid of each part. Per part it prints
// the current option of the first material slot as colour/texture name/gloss. Then come the adjust
// rates, the default animation state, the decal layers with their positions, and the animal's
// position and angles.
void Print(PopulationController herd)
{
    foreach (var animal in herd.animalList)
    {
        var cfg = animal.AnimalCfg;
        // Lazy, so it is evaluated when the string below is built and reads the options as they
        // are then.
        var options = cfg.SkinPartList.Select(part => part.Current.MaterialSet[0].Current);
        Console.WriteLine($"  [{string.Join(",", cfg.TagList)}] skins {string.Join(",", cfg.SkinPartList.Select(part => part.Current.SkinModelGuid))}"
            + $" materials {string.Join(" ", options.Select(o => $"{o.ColorList[0].Color}/{o.TextureList[0].Options[o.TextureList[0].Index].name}/{o.FloatList[0].Value:F2}"))}"
            + $" adjusts {string.Join(",", cfg.AdjustDataList.Select(ad => $"{ad.AdjustName}={ad.Rate:F2}"))} animation {cfg.AnimationConfig.DefaultState}"
            + $" decals {string.Join(",", (cfg.DecalLayers ?? new DecalInfo[0]).Select(d => $"{d?.Name}@{d?.transfrom.Position}"))}"
            + $" at {animal.transform.position} angles {animal.transform.eulerAngles}");
    }
}

// "brown" carries Count 2 against 1 for "spotted". Brown picks material option 0 and sets neck to
// 1.2. Spotted picks option 1 and adds 1 to 2 decal layers drawn from spot and stripe.
var coat = Group(FeatureCategoryType.Color,
    ("brown", 2, new PopulationModifyInfo[] { new PopulationMaterialModifyInfo { Values = { 0 } }, new PopulationAdjustModifyInfo { AdjustName = "neck", Values = { 1.2f } } }),
    ("spotted", 1, new PopulationModifyInfo[] { new PopulationMaterialModifyInfo { Values = { 1 } }, new PopulationDecalModifyInfo { Values = { "spot", "stripe" }, MinValue = 1, MaxValue = 2 } }));
// "tall" sets leg within 1.1..1.4 and picks skin option 1, the _b models. "grazing" sets the
// animation to graze or walk.
var build = Group(FeatureCategoryType.__Survivor__Test__,
    ("tall", 1, new PopulationModifyInfo[] { new PopulationAdjustModifyInfo { AdjustName = "leg", MinValue = 1.1f, MaxValue = 1.4f }, new PopulationSkinModifyInfo { Values = { 1 } } }),
    ("grazing", 1, new PopulationModifyInfo[] { new PopulationAnimationModifyInfo { Values = { "graze", "walk" } } }));
// Used only when features are re-applied. It draws a pale colour range for _Color or a gloss
// within 0.8..1.
var pale = Group(FeatureCategoryType.__Survivor__Test__,
    ("pale", 1, new PopulationModifyInfo[] { new PopulationMaterialColorModifyInfo { PropertyName = "_Color", MinValue = new Color(0.8f, 0.8f, 0.7f, 1), MaxValue = new Color(1, 1, 0.9f, 1) } }),
    ("glossy", 1, new PopulationModifyInfo[] { new PopulationMaterialFloatModifyInfo { PropertyName = "_Gloss", MinValue = 0.8f, MaxValue = 1 } }));

Console.WriteLine("== 创建族群 ==");
// Stays null until the herd callback passed to Create runs; every call from Print(herd) on needs
// that callback to have run first.
PopulationController herd = null;
new PopulationCreate(assets).Create(resourceCfg, Info(6, 2, coat, build),
    (animal, result) => Console.WriteLine($"一只动物: {(result.IsSuccess ? "成功" : result.ErrorMsg)}"),
    (ctrl, result) => { herd = ctrl; Console.WriteLine($"族群: {(result.IsSuccess ? "成功" : result.ErrorMsg)}"); },
    progress => Console.WriteLine($"整体进度 {progress:P0}"));
Print(herd);

Console.WriteLine("== 排列族群: 随机朝向, 第一只自定义位置, 换阵, 复位, 清除自定义位置后复位 ==");
// The first Print after this shows the first animal after ResetFormation while its custom position
// is set; the second shows it after ClearCustomPosition.
herd.SetRotations();
herd.SetCustomPosition(herd.animalList[0], new Vector3(-5, 0, -5));
// Info(6, 4) is built only for its formation, six slots spaced 4 apart on x.
herd.ReplaceFormation(Info(6, 4).Formation);
herd.ResetFormation();
Print(herd);
herd.ClearCustomPosition();
herd.ResetFormation();
Print(herd);

Console.WriteLine("== 重新应用特征 ==");
// Six slots for the six animals the herd was created with.
herd.SetPopulationInfo(Info(6, 4, pale), result => Console.WriteLine($"重新应用: {(result.IsSuccess ? "成功" : result.ErrorMsg)}"));
Print(herd);
// Gives a formation of four slots to a herd of six; the callback prints whatever result comes
// back.
herd.SetPopulationInfo(Info(4, 4, pale), result => Console.WriteLine($"数量不符: {(result.IsSuccess ? "成功" : result.ErrorMsg)}"));

Console.WriteLine("== 保存族群 ==");
var data = herd.ToPopulationConfig();
Console.WriteLine($"资源 {data.AnimationResourceConfigGuid} 数量 {data.Count} 阵型 {data.Formation} ({data.CustomFormationName})");
foreach (var saved in data.Animals)
{
    Console.WriteLine($"  [{string.Join(",", saved.AnimalConfig.TagList)}] 位置 {saved.Position} 角度 {saved.EulerAngles}");
}

Console.WriteLine("== 单只应用一个特征 ==");
// Copy is deep, so changing the copy leaves the herd animal's config untouched.
var one = herd.animalList[0].AnimalCfg.Copy();
new AnimalFeatherModifier().Modify(one, new PopulationFeature { Name = "old", Infos = { new PopulationAnimationModifyInfo { Values = { "sleep" } }, new PopulationAdjustModifyInfo { AdjustName = "neck", Values = { 0.7f } } } });
// Index 1 is neck in the template's adjust order.
Console.WriteLine($"  animation {one.AnimationConfig.DefaultState} neck {one.AdjustDataList[1].Rate:F2}");

/// <summary>
/// The editor's asset manager, in memory: serves each asset by guid and prints what it serves.
/// </summary>
class MemoryAssetManager : IAssetManager
{
    /// <summary>
    /// Holds objects of any type; LoadAsset casts with as, so an entry of the wrong type reads as
    /// missing.
    /// </summary>
    public readonly Dictionary<string, object> Assets = new Dictionary<string, object>();

    /// <summary>
    /// Calls back before returning. A missing or wrong-typed asset is passed as null with a failed
    /// result whose message names the guid.
    /// </summary>
    public void LoadAsset<T>(string guid, Action<T, AsyncResult> completeCb) where T : class
    {
        var asset = Assets.TryGetValue(guid, out var found) ? found as T : null;
        Console.WriteLine($"资源加载 {guid}: {(asset != null ? "成功" : "不存在")}");
        completeCb(asset, asset != null ? AsyncResult.GetSuccess() : AsyncResult.GetFailed($"资源 {guid} 不存在"));
    }
}
