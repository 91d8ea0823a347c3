/*
 * A pooled cafe client walks to a table, shows a thought cloud holding one randomly chosen pizza,
 * plays a voice clip, then writes its name, position and order into CafeSettings and hands off to
 * the cooking scene. Call InitClient first to cache the cloud and pizza list, then LaunchClient to
 * pick the pizza, then MoveCharToTable to start the sequence. The last delayed step is kept in
 * _tweenCallback so KillTween can cancel it. ActiveLastOrder shows again the pizza whose name was
 * saved in CafeSettings.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using VelbeLia.Controllers;
using VelbeLia.Settings;
using OBTAVEL_Prototype;
using UnityEngine;

namespace VelbeLia.Objects
{
	public class AnimalCafeSorterBehavior : MonoBehaviour, IPoolElement
	{
		private GameObject _staffContainer;

		private GameObject _activePizza;

		private GameObject _charClient;

		private GameObject _helperCloud;

		/// <summary>
		/// Children of pizza_container in hierarchy order; _randPizzaActive picks an index into
		/// this list.
		/// </summary>
		private List<GameObject> _pizzaAssortment;

		private string _spawnPosName;

		private float _time;

		private Tween _tweenCallback;

		private bool _indicatorsIsHidden;

		private bool _servedIsFailed;

		private Extensions.RangeI _randPizzaActive;

		private void InitClientsAssortment()
		{
			Transform pizzaContainer = _staffContainer.transform.Find("pizza_container");
			_pizzaAssortment = new List<GameObject>();
			foreach (Transform item in pizzaContainer)
			{
				_pizzaAssortment.Add(item.gameObject);
			}
		}

		private void SetOrientationsBeforeWalk()
		{
			// Only the right spawn point mirrors the character. Because the flip negates the
			// scale, calling this twice on the same client restores the original facing.
			if (_spawnPosName == "spawn_pos_right")
			{
				FlipObject(_charClient.transform);
			}
		}

		private void FlipObject(Transform flipTransf)
		{
			Vector3 localScale = flipTransf.localScale;
			localScale.x *= -1f;
			flipTransf.localScale = localScale;
		}

		/// <summary>
		/// Walk duration in seconds, chosen by GameObject name; any other name walks for 0.5 s.
		/// </summary>
		private float getTravelTime()
		{
			string clientName = gameObject.name;
			if (clientName == "char_dog_mom")
			{
				return 1.5f;
			}
			if (clientName == "char_raccoon_dad")
			{
				return 2.2f;
			}
			return 0.5f;
		}

		public void InitClient()
		{
			// Find returns null for a missing path, so a renamed child makes .gameObject throw
			// here.
			_staffContainer = transform.Find("helper_cloud/cloud_wish_char/cloud_base/staff_\u0441ontainer").gameObject;
			_helperCloud = transform.Find("helper_cloud/cloud_wish_char").gameObject;
			_randPizzaActive = new Extensions.RangeI(0, 4);
			_charClient = transform.GetChild(0).gameObject;
			_helperCloud.transform.parent.gameObject.SetActive(true);
			InitClientsAssortment();
		}

		public void LaunchClient(Transform spawnPosTransf)
		{
			_spawnPosName = spawnPosTransf.name;
			_activePizza = _pizzaAssortment[_randPizzaActive.GetRandom()];
			_activePizza.SetActive(true);
		}

		public void KillTween()
		{
			// Only a tween that is still running is killed, which stops the hand-off to the
			// cooking scene.
			if (_tweenCallback.IsActive() && _tweenCallback.IsPlaying())
			{
				_tweenCallback.Kill();
			}
		}

		public void MoveCharToTable(Vector2 targetPos)
		{
			SetOrientationsBeforeWalk();
			_charClient.GetComponent<Animator>().SetTrigger("Char_walk");
			// Total delay for char_dog_mom is 1.5 s of walking, 0.5 s of idle, 1.5 s of cloud,
			// plus the clip length.
			transform.DOMove(targetPos, getTravelTime()).SetEase(Ease.Linear).OnComplete(delegate
			{
				_charClient.GetComponent<Animator>().SetTrigger("Char_idle");
				DOVirtual.DelayedCall(0.5f, delegate
				{
					_helperCloud.GetComponent<Animator>().SetTrigger("cloud_wish_show");
					DOVirtual.DelayedCall(1.5f, delegate
					{
						_time = AudioPlayer.Instance.Play("hp-59");
						// Every delay ignores time scale, so the chain still runs while the game
						// is paused.
						_tweenCallback = DOVirtual.DelayedCall(_time, delegate
						{
							CafeSettings.spawnClientName = gameObject.name;
							CafeSettings.clientPos = new Vector2(transform.position.x, transform.position.y);
							CafeSettings.pizzaName = _activePizza.name;
							CafeSorterController.Instance.startCookingScene = true;
							// The first client always switches scenes. Later clients wait if coins
							// are still on the table, and at three serviced clients neither path
							// runs.
							if (!CafeSorterController.Instance.firstClient)
							{
								if (!CafeSettings.countServicedClients.Equals(3))
								{
									if (MoneyController.Instance.CoinsOnTable.Count != 0)
									{
										CafeSorterController.Instance.waitForCoinsCollected = true;
									}
									else
									{
										SceneLoader.Instance.SwitchToScene(Scenes.CafeCooking);
									}
								}
							}
							else if (CafeSorterController.Instance.firstClient)
							{
								SceneLoader.Instance.SwitchToScene(Scenes.CafeCooking);
							}
						}, ignoreTimeScale: true);
					}, ignoreTimeScale: true);
				}, ignoreTimeScale: true);
			});
		}

		public void ActiveLastOrder()
		{
			// The container is looked up again here, so this works even if InitClient was never
			// called.
			_staffContainer = transform.Find("helper_cloud/cloud_wish_char/cloud_base/staff_\u0441ontainer").gameObject;
			Transform pizzaContainer = _staffContainer.transform.Find("pizza_container");
			foreach (Transform item in pizzaContainer)
			{
				if (item.name.Equals(CafeSettings.pizzaName))
				{
					item.gameObject.SetActive(true);
				}
			}
		}

		public virtual void SetActiveObject(bool activeState)
		{
			gameObject.SetActive(activeState);
		}
	}
}
