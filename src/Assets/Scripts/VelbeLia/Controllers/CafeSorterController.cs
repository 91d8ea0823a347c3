/*
 * Runs the cafe level. InitAwake caches scene objects and either starts or resumes the shared
 * timer. When CafeSettings says a client was spawned, InitStart restores that client and plays a
 * chain of delayed tweens that cooks the ordered pizza and boxes it. Once the box closes, the
 * touch handlers let the player drag it to the client, or tap it when swipe is off. Delivery drops
 * coins and spawns the next client. The game ends when time runs out or three clients are served,
 * and the end popup waits until the coin table is empty. Delayed calls pushed onto
 * _destroyableTweens are killed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using VelbeLia.Common;
using VelbeLia.Objects;
using VelbeLia.Settings;
using VelbeLia.Spawners;
using OBTAVEL_Tutorials;
using OBTAVEL_Prototype;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VelbeLia.Controllers
{
	public class CafeSorterController : ABaseLevel
	{
		/// <summary>
		/// Assigned in InitAwake and read by CookerController to reach the steam objects.
		/// </summary>
		public static CafeSorterController Instance;
		
		private GameObject _clientsPool;
		private GameObject _pizzaPlaceHolder;
		private GameObject _pizzaPack;
		private GameObject _servicedClient;
		private GameObject _rack;
		private GameObject _stove;
		private GameObject _cooker;
		
		private CafeSorterSpawner _spawner;
		
		/// <summary>
		/// The nested cooking callbacks push each new delayed call as they run, so the stack only
		/// holds tweens created before the object is destroyed.
		/// </summary>
		private Stack<Tween> _destroyableTweens = new Stack<Tween>();
		private List<GameObject> _pizzaContainer;
		
		public FingerTutorial _finger;

		/// <summary>
		/// Set for AGE_TWO_PLUS. A tap then sends the box to the client automatically, and
		/// MovePizzaToBack does nothing.
		/// </summary>
		private bool _swipeOff;
		
		/// <summary>
		/// Becomes true once the dragged box comes within 1.2 units of the client, and from then on
		/// blocks further dragging and the return-to-start move.
		/// </summary>
		private bool _packageTargetReached;
		private bool _callOnce;

		private bool _hasDestroyedTimer;

		private bool _hasCoinsCharge;

		/// <summary>
		/// Set when the pizza pack finishes closing and gates every touch handler. It is cleared
		/// while the box flies to the client or back to its start.
		/// </summary>
		private bool _isMovePizzaToClient;

		protected event Action<int> AllCoinsReceivedEvent;

		public int rewardForSceneCount { get; set; }

		public bool startCookingScene { get; set; }

		public bool waitForCoinsCollected { get; set; }

		public bool firstClient { get; set; }

		private bool _timeIsOver;
		
		/// <summary>
		/// Both are found by fixed scene paths in InitAwake.
		/// </summary>
		public GameObject steamOnStove { get; set; }
		public GameObject steam { get; set; }


		private Tween _pizzaPackHelperTween;
		private string _thanksSound;

		private float _time;

		#region Base Behavior

		protected override void InitAwake()
		{
			//init cache
			var locationTransform = GameObject.Find("cafe_sorter").transform;
			_clientsPool = locationTransform.Find("clients_pool").gameObject;
			_pizzaPlaceHolder = locationTransform.Find("pizza_container").gameObject;
			_stove = locationTransform.Find("stove/stove_anim").gameObject;
			_pizzaPack = locationTransform.Find("pissa_pack/pissa anim").gameObject;
			_servicedClient = locationTransform.Find("serviced_client").gameObject;
			_rack = locationTransform.Find("rack").gameObject;
			_cooker = locationTransform.Find("char_hippo_cook").gameObject;
			steam = locationTransform.Find("char_hippo_cook/Telo/Ruka_2/lopata/steam").gameObject;
			steamOnStove = locationTransform.Find("stove/stove_anim/steam").gameObject;
			
			Instance = this;

			PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2, -0.9f, 0), Vector3.one * 8.5f);

			// "NONE" marks a fresh visit, which starts a new count of 190. Any other name means
			// the player has come back from cooking, so the running timer continues and the
			// served-client count goes up by one.
			if (!CafeSettings.pizzaName.Equals("NONE"))
			{
				TimeController.Instance.ActivateTimer(new Vector2(343, 115), true);
				TimeController.Instance.ShowTimer(new Vector2(343, -10));
				TimeController.Instance.Continue();
				CafeSettings.countServicedClients++;
			}
			else
			{
				TimeController.Instance.ActivateTimer(new Vector2(343, 115));
				TimeController.Instance.ShowTimer(new Vector2(343, -10));
				TimeController.Instance.StartCount(190);
			}
		}

		protected override void InitStart()
		{
			if (AgeController.IsAge(Age.AGE_TWO_PLUS))
			{
				_swipeOff = true;
			}
			
			_spawner = _clientsPool.GetComponent<CafeSorterSpawner>();
			
			if (CafeSettings.isSpawnClient)
			{
				_pizzaContainer = new List<GameObject>();
				
				// The children of pizza_container become the lookup list that CookPizza searches
				// by GameObject name.
				foreach (Transform child in _pizzaPlaceHolder.transform)
				{
					_pizzaContainer.Add(child.gameObject);
				}
				
				InitServicedClient();
				
				CookPizza(CafeSettings.pizzaName);
			}
				
			MoneyController.Instance.SetActiveState(true);
			MoneyController.Instance.OnCoinsReceived += MoneyReceiveHandler;
			TimeController.Instance.TimeIsOverEvent += TimeIsOverHandler;
			
			// Covers the case where the time already ran out before the handler was subscribed, so
			// the end state is still set.
			if (TimeController.Instance.LeftTime < 0.01f)
				TimeIsOverHandler();
			
		}


		private void TimeIsOverHandler()
		{
			CafeSettings.endOfGame = true;
			TimeController.Instance.HideTimer(new Vector2(343, 115));
		}

		/// <summary>
		/// The count argument is ignored. PizzaReachedTarget also calls this directly with 1 to
		/// re-check the end conditions.
		/// </summary>
		private void MoneyReceiveHandler(int count)
		{
			if (MoneyController.Instance.CoinsOnTable.Count == 0 && CafeSettings.endOfGame)
			{
				_timeIsOver = true;
				EndOfTheGame();
			}
			
			// Loads the cooking scene only after every coin on the table has been collected.
			if (waitForCoinsCollected && MoneyController.Instance.CoinsOnTable.Count == 0)
			{
				waitForCoinsCollected = false;
				SceneLoader.Instance.SwitchToScene(Scenes.CafeCooking);
			}
		}


		void EndOfTheGame()
		{
			// Cleared first so later coin events cannot trigger the end sequence a second time.
			CafeSettings.endOfGame = false;
			
			if (_servicedClient.transform.childCount > 0)
			{
				_servicedClient.transform.GetChild(0).gameObject.SetActive(false);
			}
			
			if (_spawner.activeClient != null)
			{
				_spawner.activeClient.gameObject.SetActive(false);
				_spawner.activeClient.GetComponent<AnimalCafeSorterBehavior>().KillTween();
			}
			
			PopUpController.Instance.ShowPopUpMenu(CafeSettings.countServicedClients);
			CafeSettings.ReleaseCafeSorter();
		}

		private void OnDestroy()
		{
			// When startCookingScene is true the level is being left for cooking, so the order is
			// kept. Otherwise it is reset so the next visit starts fresh.
			if (!startCookingScene)
			{
				CafeSettings.pizzaName = "NONE";
				CafeSettings.spawnClientName = "NONE";
				CafeSettings.isSpawnClient = false;
			}
			
			while (_destroyableTweens.Count > 0)
			{
				_destroyableTweens.Pop().KillIfPlaying();
			}

			MoneyController.Instance.SetActiveState(false);
			TimeController.Instance.TimeIsOverEvent -= TimeIsOverHandler;
			MoneyController.Instance.OnCoinsReceived -= MoneyReceiveHandler;
			DestroyTimer();
			
			PopUpController.Instance.DeactivatePopUpMenu();
		}

		void DestroyTimer()
		{
			// Guards against tearing down the timer twice.
			if (!_hasDestroyedTimer)
			{
				_hasDestroyedTimer = true;
				TimeController.Instance.HideTimer(new Vector2(343, 115));
				TimeController.Instance.DeactivateTimer();
				TimeController.Instance.StopCount();
			}
		}
		
		#endregion

		#region InitGameProcess

		private void InitServicedClient()
		{
			//restore last spawned client on scene
			_spawner.lastSpawnClient.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Char_idle");
			_spawner.lastSpawnClient.GetComponent<AnimalCafeSorterBehavior>().ActiveLastOrder();
			
			var cloudWish = _spawner.lastSpawnClient.transform.GetChild(1).gameObject;
			cloudWish.SetActive(true);
			cloudWish.transform.Find("cloud_wish_char").GetComponent<Animator>().SetTrigger("cloud_wish_show");
			
			// Puts the client back at the position saved in CafeSettings.clientPos.
			_spawner.lastSpawnClient.transform.position = CafeSettings.clientPos;
		}

		/// <summary>
		/// Copies the matching pizza sprite onto the shovel, the stove food (the stove's fifth
		/// child) and the box. It then chains DelayedCalls, each lasting the length of the clip
		/// just played, so every step begins when the previous animation ends. If no container
		/// child matches pizzaName, the sprites stay as they were but the sequence still runs.
		/// </summary>
		private void CookPizza(string pizzaName)
		{
			//geting objects
			GameObject stoveFood = _stove.transform.GetChild(4).gameObject;
			var pizzaFromBox = _pizzaPack.transform.Find("pisssa_1/pizza").GetComponent<SpriteRenderer>();

			//takinng pizza from container
			foreach (var item in _pizzaContainer)
			{
				// When several children share the name, the last match wins.
				if (item.name.Equals(pizzaName))
				{
					GetCookerPizza().enabled = true;
					
					GetCookerPizza().sprite = item.GetComponent<SpriteRenderer>().sprite;
					//stove cooked pizza change
					stoveFood.GetComponent<SpriteRenderer>().sprite = item.GetComponent<SpriteRenderer>().sprite;
					pizzaFromBox.sprite = item.GetComponent<SpriteRenderer>().sprite;
				}
			}
			
			//getting animators
			var pizzaPackAnimator = _pizzaPack.GetComponent<Animator>();
			var cookerAnimator = _cooker.GetComponent<Animator>();
			var stoveAnimator = _stove.GetComponent<Animator>();

			//Takin animation time
			var stoveOpenTime = stoveAnimator.GetCurrentClipLength("stove_open");
			var stoveCloseTime = stoveAnimator.GetCurrentClipLength("stove_close");
			var pizzaCookingTime = stoveAnimator.GetCurrentClipLength("cocking_pizza");
			var showShovelTime = cookerAnimator.GetCurrentClipLength("get_pizza_on_shovel");
			var hideShovelTime = cookerAnimator.GetCurrentClipLength("hide_shovel");
			var pizzaToOvenTime = cookerAnimator.GetCurrentClipLength("pizza_to_oven");
			var pizzaFromOvenTime = cookerAnimator.GetCurrentClipLength("pizza_from_oven");
			var pizzaToPackTime = cookerAnimator.GetCurrentClipLength("pizza_to_pack");
			var packOpenTime = pizzaPackAnimator.GetCurrentClipLength("open_pack");
			var packCloseTime = pizzaPackAnimator.GetCurrentClipLength("close_pack");

			//Start cocking pizza process			
			_destroyableTweens.Push(DOVirtual.DelayedCall(1f, () =>
			{
				cookerAnimator.Play("get_pizza_on_shovel");
				
				_destroyableTweens.Push(DOVirtual.DelayedCall(showShovelTime, () =>
				{
					// Mirrors the cook on x to face the stove. The flip at the pack step turns him
					// back.
					_cooker.transform.localScale =
						new Vector3(_cooker.transform.localScale.x * (-1), 
							_cooker.transform.localScale.y, 
							_cooker.transform.localScale.z);
					
					cookerAnimator.Play("walk_with_shovel_pizza");
					cookerAnimator.Play("cook_with_pizza_idle");
					
					AudioPlayer.Instance.Play("open_mic", 0, 0.3f);
					stoveAnimator.Play("stove_open");
					_destroyableTweens.Push(DOVirtual.DelayedCall(stoveOpenTime, () =>
					{
						cookerAnimator.Play("pizza_to_oven");
						
						_destroyableTweens.Push(DOVirtual.DelayedCall(pizzaToOvenTime, () =>
						{
							stoveAnimator.Play("stove_close");
							AudioPlayer.Instance.Play("mik zak");
							
							_destroyableTweens.Push(DOVirtual.DelayedCall(stoveCloseTime, () =>
							{
								stoveAnimator.Play("cocking_pizza");
								// The sound started here is stopped by name when the cooking
								// clip's time has elapsed.
								AudioPlayer.Instance.Play("mik rabotaet", 0, 1, true);
								
								_destroyableTweens.Push(DOVirtual.DelayedCall(pizzaCookingTime, () =>
								{
									steamOnStove.GetComponent<ParticleSystem>().Play();
									AudioPlayer.Instance.Stop("mik rabotaet");
									AudioPlayer.Instance.Play("microwave");
									
									stoveAnimator.Play("stove_open");
									AudioPlayer.Instance.Play("open_mic");
									
									_destroyableTweens.Push(DOVirtual.DelayedCall(stoveOpenTime, () =>
									{
										cookerAnimator.Play("pizza_from_oven");
										_destroyableTweens.Push(DOVirtual.DelayedCall(pizzaFromOvenTime, () =>
										{
											HideWishCloudClient();
											stoveAnimator.Play("stove_close");
											AudioPlayer.Instance.Play("mik zak");
											pizzaPackAnimator.Play("open_pack");

											
											_destroyableTweens.Push(DOVirtual.DelayedCall(packOpenTime, () =>
											{
												cookerAnimator.Play("pizza_to_pack");
												
												_destroyableTweens.Push(DOVirtual.DelayedCall(pizzaToPackTime, () =>
												{
													steam.GetComponent<ParticleSystem>().Stop();
													cookerAnimator.Play("walk_with_shovel");
													_cooker.transform.localScale =
														new Vector3(_cooker.transform.localScale.x * (-1), 
															_cooker.transform.localScale.y, 
															_cooker.transform.localScale.z);
													cookerAnimator.Play("hide_shovel");
													
													// The hide_shovel wait and the close_pack wait below
													// run in parallel, not one after the other.
													_destroyableTweens.Push(DOVirtual.DelayedCall(hideShovelTime, () =>
													{
														cookerAnimator.Play("Char_idle");													
													}));
													
													pizzaPackAnimator.Play("close_pack");
													_destroyableTweens.Push(DOVirtual.DelayedCall(packCloseTime, () =>
													{
														// The box collider is enabled only now, so the box
														// cannot be taken before packing finishes.
														_pizzaPack.transform.parent.GetComponent<Collider2D>().enabled = true;
														_isMovePizzaToClient = true;
														
														// AGE_ONE_TWO gets an endlessly looping punch-scale
														// hint on the box. Every other age gets a finger
														// drag tutorial from the box to the client.
														if (AgeController.GetAge() == Age.AGE_ONE_TWO)
														{
															_pizzaPackHelperTween = _pizzaPack.transform.parent.DOPunchScale(_pizzaPack.transform.parent.localScale * 0.2f, 1)
																.SetEase(Ease.Linear)
																.SetLoops(-1);
														}
														else
														{
															_finger = new FingerTutorial(new Drag (_pizzaPack.transform.parent, _spawner.lastSpawnClient.transform, 1.2f));
															_finger.Play();	
														}
													}));
												}));
											}));
										}));
									}));
								}));
							}));
						}));
					}));
				}));
			}));
		}

		#endregion

		#region Client

		private void HideWishCloudClient()
		{
			var cloudWish = _spawner.lastSpawnClient.transform.Find("helper_cloud/cloud_wish_char").gameObject;
			cloudWish.GetComponent<Animator>().SetTrigger("cloud_wish_hide");
     		
			_time = cloudWish.GetComponent<Animator>().GetCurrentClipLength("cloud_hide");
		}

		#endregion

		#region Moving Object(PizzaBox)

		/// <summary>
		/// Tap-mode delivery. Clearing the flag and the collider stops repeated taps from starting
		/// a second move. After the 0.5 s flight, PizzaReachedTarget adds a further 0.25 s move
		/// onto the same position.
		/// </summary>
		private void MovePackagePizzaToClient()
		{
			if (_isMovePizzaToClient)
			{
				AudioPlayer.Instance.Play("Zvyk zaleta");
				_pizzaPackHelperTween.Kill();
				var pizzaObject = _takenObject;

				_isMovePizzaToClient = false;
				
				pizzaObject.GetComponent<Collider2D>().enabled = false;
				pizzaObject.transform.DOMove(_spawner.lastSpawnClient.transform.position, 0.5f)
					.SetEase(Ease.Linear)
					.OnComplete(() =>
					{
						PizzaReachedTarget(pizzaObject);
					});
			}	
		}

		private void CheckPizzaPos()
		{
			GameObject pizza = _takenObject;
			
			// Drag-mode delivery triggers as soon as the box is within 1.2 world units of the
			// client.
			if (Vector3.Distance(pizza.transform.position, _spawner.lastSpawnClient.transform.position) < 1.2f)
			{
				_packageTargetReached = true;
				PizzaReachedTarget(pizza);
			}
		}

		/// <summary>
		/// Hides the box and shows the pizza in the client's hand. It plays a thanks line and puts
		/// two coins on the table, which are auto-collected after 4 s. When the line ends, the
		/// client walks out and the next client may spawn.
		/// </summary>
		void PizzaReachedTarget(GameObject pizzaObject)
		{
			pizzaObject.transform.DOMove(_spawner.lastSpawnClient.transform.position, 0.25f)
				.SetEase(Ease.Linear)
				.OnComplete(()=>
				{
					//hide box
					pizzaObject.SetActive(false);
					var character = _spawner.lastSpawnClient.transform.GetChild(0).gameObject;
					
					//active pizza on hands
					var pizzaOnClient = character.transform.Find("Telo/Ruka_2/pizza");
					pizzaOnClient.gameObject.SetActive(true);

					// A client whose name contains "mom" gets the mom line. Anyone else gets one
					// of two dad lines, since Random.Range with ints excludes the maximum and so
					// returns 0 or 1.
					if (_spawner.lastSpawnClient.name.Contains("mom"))
					{
						_thanksSound = "mom_thanks";
					}
					else
					{
						var dadThanksSound = new List<string> {"dad_thanks1", "dad_thanks2"};
						var thanksSoundIndex = Random.Range(0, dadThanksSound.Count);
						_thanksSound = dadThanksSound[thanksSoundIndex];
					}

					// The returned clip length becomes the delay before the client walks out.
					var clipLength = AudioPlayer.Instance.Play(_thanksSound);
				
					character.GetComponent<Animator>().SetTrigger("Char_idle_talk");
					
					//put coins on table
					MoneyController.Instance.
						PutCoinOnTable(_spawner.lastSpawnClient.transform.position,
							new Vector2(-0.12f, -0.50f), 2);

					// With false as the ignoreTimeScale argument, this delay follows
					// Time.timeScale.
					_destroyableTweens.Push(DOVirtual.DelayedCall(4f, () =>
					{
						MoneyController.Instance.TakeAllCoins();
					}, false));

					_time = character.GetComponent<Animator>().GetCurrentClipLength("joy");
					
					// This call is not pushed onto _destroyableTweens, so OnDestroy does not kill
					// it.
					DOVirtual.DelayedCall(clipLength, () =>
					{
						//change animation on walkOut
						character.GetComponent<Animator>().SetTrigger("Char_walk_out");
						CafeSettings.lastSpawnClient.Add(character.transform.parent.name);
						
						// The next client spawns only while the served count is not 3, the game
						// has not ended and more than 0.001 of time is left.
						if (!CafeSettings.countServicedClients.Equals(3) && !CafeSettings.endOfGame 
						                                                 && TimeController.Instance.LeftTime > 0.001f)
						{
							_spawner.SpawnClient();
						}

						// After the third client, MoneyReceiveHandler is called so the game ends
						// at once if the table is already empty. Otherwise the next coin event
						// ends it.
						if (CafeSettings.countServicedClients == 3)
						{
							CafeSettings.endOfGame = true;
							MoneyReceiveHandler(1);
						}
						
						
						//walk client to the exit
						character.transform.parent.DOMove(new Vector2(10.82f, -5.62f), 3.5f)
							.SetEase(Ease.Linear).OnComplete(() =>
							{
								character.transform.parent.gameObject.SetActive(false);
								_spawner.lastSpawnClient.SetActive(false);
								// Reparenting under serviced_client lets EndOfTheGame find and
								// hide this client as child 0.
								_spawner.lastSpawnClient.transform.parent = _servicedClient.transform;
							});
					});

				});
		}
		
		private void OnPackageDrag()
		{
			// Drag is only followed until the target is reached. CheckPizzaPos then hands the box
			// over.
			if (_isDragable && !_packageTargetReached)
			{
				//destroing helper
				if (_pizzaPackHelperTween != null && _pizzaPackHelperTween.IsPlaying())
				{
					_pizzaPackHelperTween.Kill();
				}
				DragItem();
				CheckPizzaPos();
			}
		}

		/// <summary>
		/// Sends the box back to _oldPos over 0.5 s. Touches are ignored until the tween completes
		/// and sets the flag again.
		/// </summary>
		private void MovePizzaToBack()
		{
			if (!_swipeOff)
			{
				if (_isMovePizzaToClient && !_packageTargetReached)
				{
					var packagePizza = _takenObject;
					_isMovePizzaToClient = false;
					packagePizza.transform.DOMove(_oldPos, 0.5f)
						.OnComplete(()=>
						{
							_isMovePizzaToClient = true;
						})
						.SetEase(Ease.Linear);
				}	
			}
		}

		#endregion

		SpriteRenderer GetCookerPizza()
		{
			var cookerPizza = _cooker.transform.Find("Telo/Ruka_2/lopata/Pizza").GetComponent<SpriteRenderer>();
			return cookerPizza;
		}

		/// <summary>
		/// Maps the served-client count to coins: 1 gives 2, 2 gives 4, 3 gives 6, and any other
		/// count gives 0.
		/// </summary>
		public int SetCoins()
		{
			var retCoin = 0;
			switch (CafeSettings.countServicedClients)
			{
				case 1 : 
					retCoin = 2;
					break;
				
				case 2 :
					retCoin = 4;
					break;
				
				case 3 :
					retCoin = 6;
					break;
			}

			return retCoin;
		}

		#region TouchType

		/// <summary>
		/// Only the object named "pissa_pack" reacts, either by starting a drag or, with swipe off,
		/// by flying straight to the client.
		/// </summary>
		protected override void OnTouchDown()
		{
			TakeObject(()=>
			{
				if (_isMovePizzaToClient && _takenObject != null && _takenObject.name.Equals("pissa_pack"))
				{
					if (!_swipeOff)
					{
						_isDragable = true;
					}
					else
					{
						MovePackagePizzaToClient();
					}
				}
			});
		}

		protected override void OnTouch()
		{
			if (_isMovePizzaToClient && _takenObject != null)
			{
				OnPackageDrag();
			}
		}

		/// <summary>
		/// On release the box goes back to its start unless it already reached the client.
		/// </summary>
		protected override void OnTouchUp()
		{
			if (_isMovePizzaToClient && _takenObject != null)
			{
				ReleaseObject(()=>
				{
					MovePizzaToBack();
				});
			}
		}

		#endregion
	}
}
