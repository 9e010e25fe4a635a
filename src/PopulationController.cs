/*
 * Keeps a fixed list of animal controllers and a formation controller built over their transforms,
 * and routes every placement call (rebuild, reset, custom positions) to that formation controller.
 * SetPopulationInfo reconfigures the existing animals: it modifies config copies with the shared
 * feather modifier, then for each animal applies the config and, in sequence, changes each skin
 * part and reapplies materials, reporting through the caller's callback. ToPopulationConfig
 * snapshots the resource config, formation and each animal's config and transform into a
 * PopulationData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AnimalEditor.Common;
using Formation;
using UnityEngine;

namespace AnimalEditor.Population
{
	public class PopulationController	
	{
		private AnimalResourceConfig           _animalResCfg;
		private readonly List<IAnimalController>        _animalList;
		private readonly AnimalFeatherModifier          _featherModifier;
		private readonly FormationController            _formationCtrl;

		public ReadOnlyCollection<IAnimalController>    animalList { get; }

	    public PopulationController(AnimalResourceConfig animalResCfg, 
			AnimalFeatherModifier featherModifier, 
			IEnumerable<IAnimalController>  animals, 
			IFormation formation)
		{
			_animalResCfg = animalResCfg;
			_featherModifier = featherModifier;
			_animalList      = new List<IAnimalController>(animals);
			animalList       = new ReadOnlyCollection<IAnimalController>(_animalList);
		    // The formation controller holds the animals' transforms, so positions it sets act on
		    // the same objects listed in _animalList.
		    _formationCtrl   = new FormationController(formation,animals.Select(a => a.transform));

            // Places the animals into the initial formation right after it is built.
            _formationCtrl.Reset();
		}

		public void SetRotations()
		{
			foreach (var animal in _animalList) 
				animal.transform.localEulerAngles = new Vector3(0, UnityEngine.Random.Range(0f,360f),0);
		}

		public void SetRotations(Vector3 eulerAngle)
		{
			foreach (var animal in _animalList) 
				animal.transform.localEulerAngles = eulerAngle;
		}

	    public void ReplaceFormation(IFormation formation)
	    {
	        _formationCtrl.Rebuild(formation);
	        // Rebuild alone does not reposition anything here; Reset applies the new formation to
	        // the transforms.
	        _formationCtrl.Reset();
	    }

	    public void ResetFormation() { _formationCtrl.Reset(); }

	    public void SetCustomPosition(IAnimalController animalController, Vector3 position)
	    {
	        _formationCtrl.SetCustomPosition(animalController.transform,position);
	    }

	    public void ClearCustomPosition() { _formationCtrl.ClearCustomPosition(); }


		public void SetPopulationInfo(PopulationInfo populartion, Action<AsyncResult> completeCb)
		{
			// Only an equal count is accepted, so a population info sized for another count fails
			// through the callback and changes nothing.
			if (populartion.Count == _animalList.Count)
			{
				var modifyCfgs = (_animalList.Select(animalCtrl => animalCtrl.AnimalCfg.Copy())).ToArray();
				_featherModifier.Modify(modifyCfgs, populartion.CategoryInfoGroups);
				// Checked before any animal is touched, so a failed modification leaves every
				// animal on its current config.
				if (_featherModifier.IsLastModifyError)
				{
					completeCb?.Invoke(AsyncResult.GetFailed($"存在错误的修改项, 请确保配置文件正确"));
					return;
				}

				var asyncSpawn = new AsyncSpawn(completeCb);
				// With the count check above both lengths are equal, so this visits every animal
				// once.
				for (int i = 0; i < Math.Min(modifyCfgs.Length, _animalList.Count); i++)
				{
					var animal    = _animalList[i];
					var animalCfg = modifyCfgs[i];

					asyncSpawn.Add(cb => {
						animal.SetAnimalConfig(animalCfg, r => {
							// A failed config skips that animal's skin changes and hands the
							// failure straight to the spawn group.
							if (!r.IsSuccess)
							{
								cb?.Invoke(r);
								return;
							}

							// Completes with cb once all of this animal's skin parts have run one
							// after another.
							var asyncSequence = new AsyncSequence(cb);
							foreach (var skinPart in animalCfg.SkinPartList)
							{
								asyncSequence.Add(cb1 => {
									animal.ChangeSkin(skinPart.Current.SkinModelGuid,
										skinPart.Name,
										result => {
											// Controller i takes entry i of the part's
											// MaterialSet, so that set needs at least as many
											// entries as there are material controllers; null
											// controllers are skipped.
											for (int materialIndex = 0; materialIndex < animal.MaterialControllerList.Count; materialIndex++)
											{
												animal.MaterialControllerList[materialIndex]
													?.ChangeMaterial(skinPart.Current.MaterialSet[materialIndex].Index);

												animal.MaterialControllerList[materialIndex]
													?.Apply();
											}

											// The skin result is passed on after the materials are
											// applied, whether it succeeded or not.
											cb1?.Invoke(result);
										});
								});
							}

							asyncSequence.Do();
						});
					});
				}

				asyncSpawn.Do();
			}
			else
			{
				completeCb?.Invoke(AsyncResult.GetFailed($"族群数量与现有数量不一致, 请调用创建接口! "));
			}
		}

	    public PopulationData ToPopulationConfig()
	    {
			// The formation is stored by its type name; CustomFormationName is null unless the
			// formation is a CustomFormation.
			var animalPopulationConfig = new PopulationData
			{
				AnimationResourceConfigGuid = _animalResCfg.guid
				,ResourceConfig             = _animalResCfg
				, Count                     = _animalList.Count
				, Formation                 = _formationCtrl.Formation.GetType().Name
				, CustomFormationName       = (_formationCtrl.Formation as CustomFormation)?.Name
			};

			foreach (var animalController in _animalList)
			{
				var animalCtrl = animalController.GetComponent<IAnimalController>();
				// Uses world position and euler angles, while SetRotations writes local euler
				// angles.
				animalPopulationConfig.Animals.Add(new PopulationAnimalInfo
				{
					AnimalConfig = animalCtrl.AnimalCfg
					, Position    = animalController.transform.position
					, EulerAngles = animalController.transform.eulerAngles
				});
			}

			return animalPopulationConfig;
		}
	}
}
