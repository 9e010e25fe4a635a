/*
 * Turns a resource config into animal configs and then into a live population. GetAnimalPoplation
 * builds one template from the resource config, copies it once per animal, and applies the feature
 * groups with the feather modifier. Create runs that, then spawns each config through
 * AnimalAvatar.Create inside an AsyncSequence with per-animal progress, and once the sequence
 * finishes wraps the spawned animals in a PopulationController sharing the same feather modifier.
 */
using System;
using System.Collections.Generic;
using AnimalEditor.Avatar;
using AnimalEditor.Common;
using UnityEngine;

namespace AnimalEditor.Population
{
	public class PopulationCreate
	{
		private readonly IAssetManager                        _assetManager;
		private readonly AnimalFeatherModifier                _featherModifier;

		public PopulationCreate(IAssetManager assetManager)
		{
			_assetManager = assetManager;
			// This one modifier instance is also handed to every PopulationController that Create
			// builds.
			_featherModifier = new AnimalFeatherModifier();
		}

		public void GetAnimalPoplation(
			AnimalResourceConfig    animalResCfg,
			IList<PopulationFeatureInfoGroup> categoryInfos,
			int                     totalCount,
			Action<AsyncResult<AnimalConfig[]>> completeCallback)
		{
			animalResCfg.ToAnimalConfig(_assetManager, ( animalCfg,result ) => {
				if (result.IsSuccess)
				{
					// A totalCount of zero gives an empty array and a success result; a negative
					// count throws when the array is allocated.
					var animalCfgs = new AnimalConfig[totalCount];
					for (int i = 0; i < totalCount; i++)
					{
						animalCfgs[i]                = animalCfg.Copy();
						animalCfgs[i].ResourceCfg = animalResCfg;
					}

					// The modifier edits all copies together, and one bad modification fails the
					// whole batch.
					_featherModifier.Modify(animalCfgs, categoryInfos);
					if (_featherModifier.IsLastModifyError)
					{
						completeCallback?.Invoke(AsyncResult<AnimalConfig[]>.GetFailed($"存在错误的修改项, 请确保配置文件正确"));
						return;
					}

					completeCallback?.Invoke(AsyncResult<AnimalConfig[]>.GetSuccess(animalCfgs));
				}
				else
				{
					completeCallback?.Invoke(AsyncResult<AnimalConfig[]>.GetFailed($"批量生成动物模板失败: {result.ErrorMsg}"));
				}
			});
		}

		public void Create(
			AnimalResourceConfig     animalResCfg,
			PopulationInfo           createInfo,
			Action<IAnimalController, AsyncResult> singleCompleteCallback,
			Action<PopulationController, AsyncResult> allCompleteCallback,
			Action<float> progressCallback = null)
		{
			GetAnimalPoplation(animalResCfg,
				createInfo.CategoryInfoGroups,
				createInfo.Count,
				result => {
					if (result.IsSuccess)
					{
						// Only animals whose creation succeeded are added, so the controller may
						// hold fewer than createInfo.Count animals.
						var animalList = new List<IAnimalController>();
						var asyncSequence = new AsyncSequence(res => {
							var populationCtrl = new PopulationController(animalResCfg,
								_featherModifier,
								animalList,
								createInfo.Formation
							);
							// Receives the sequence's final result together with the controller.
							allCompleteCallback?.Invoke(populationCtrl, res);
						});

						var progressAction = new ProgressAction(progressCallback,"族群创建整体进度");

						foreach (var animalCfg in result.Object)
						{
							// Every animal's part is added before the first spawn reports, so the whole
							// progress counts all animals from the start.
							var animalProgress = new ProgressAction(progressAction.GetProgressAction(1),"族群创建单只进度");
							asyncSequence.Add(createCb => {
								 CoroutineHelper.Instance.Invoke(() => {
									AnimalAvatar.Create(animalCfg,
										 _assetManager,
										 (animal, r) => {
											if (r.IsSuccess)
											{
												animalList.Add(animal);
												Debug.Log($"<color=green>创建成功</color>");
											}
											else
											{
												Debug.Log($"<color=red>创建失败 ： </color>"+r.ErrorMsg);
											}
											 // The per-animal callback runs for failures too, with
											 // r carrying the error.
											 singleCompleteCallback?.Invoke(animal, r);
											 // Signals this step done so the sequence can go on to
											 // the next animal.
											 createCb?.Invoke(r);
										 },
										 animalProgress
									 );});
							});
						}

						asyncSequence.Do();
					}
					else
					{
						// When the templates could not be built, both callbacks get a null object
						// and the same failure.
						singleCompleteCallback?.Invoke(null,result);
						allCompleteCallback?.Invoke(null,result);
					}
				});
		}
	}
}
