/*
 * Shows a multiplication question as a gate and reads the answer from the number-row keys or an
 * on-screen decimal pad. Init must run before Update, which reads the keyboard and answer that
 * Init sets up. Each frame Update builds the answer; on a match, or once the answer reaches two
 * digits, it sets restartingWrongAnswer and starts one of two coroutines. A correct answer closes
 * the popup and confirms the gate, while the third wrong answer closes it without confirming.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;

public class AgeGatePopup : BasePopup {

	[SerializeField]
	private TextMeshProUGUI Header;
	[SerializeField]
	private TextMeshProUGUI Body;
	[SerializeField]
	private TextMeshProUGUI CurrentQuestion;

	[SerializeField]
	private TextMeshProUGUI CurrentAnswerText;

	private string currentAnswer;
	/// <summary>
	/// Factors of the question; their product is the expected answer.
	/// </summary>
	private int rand;
	private int rand2;

	/// <summary>
	/// Wrong answers so far; Init does not reset it, so tries carry across new questions.
	/// </summary>
	private int currentTries;
	
	private TouchScreenKeyboard keyboard;

	/// <summary>
	/// Set while an answer coroutine is pending, so Update stops reading input and checking.
	/// </summary>
	private bool restartingWrongAnswer;

	void Start () {
		TouchScreenKeyboard.hideInput = true;
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			CloseButtonClicked();
		}
		timeSpentOnScreen += Time.deltaTime;
		if(!restartingWrongAnswer) {
			// Adding an int to a string appends its digit: pressing 4 then 2 gives "42".
			if(Input.GetKeyDown(KeyCode.Alpha1)) {
				currentAnswer += 1;
			}
			if(Input.GetKeyDown(KeyCode.Alpha2)) {
				currentAnswer += 2;
			}
			if(Input.GetKeyDown(KeyCode.Alpha3)) {
				currentAnswer += 3;
			}
			if(Input.GetKeyDown(KeyCode.Alpha4)) {
				currentAnswer += 4;
			}
			if(Input.GetKeyDown(KeyCode.Alpha5)) {
				currentAnswer += 5;
			}
			if(Input.GetKeyDown(KeyCode.Alpha6)) {
				currentAnswer += 6;
			}
			if(Input.GetKeyDown(KeyCode.Alpha7)) {
				currentAnswer += 7;
			}
			if(Input.GetKeyDown(KeyCode.Alpha8)) {
				currentAnswer += 8;
			}
			if(Input.GetKeyDown(KeyCode.Alpha9)) {
				currentAnswer += 9;
			}
			if(Input.GetKeyDown(KeyCode.Alpha0)) {
				currentAnswer += 0;
			}

			if(keyboard.active) {
				// Trims the pad text to two characters, then drops a last character that is not a
				// digit, keeping the one before it.
				if(keyboard.text.Length > 2) {
					keyboard.text = keyboard.text[0].ToString() + keyboard.text[1].ToString();
				}

				if(keyboard.text.Length > 0) {
					if(keyboard.text[keyboard.text.Length - 1].ToString() != "0") {
						if(keyboard.text[keyboard.text.Length - 1].ToString() != "1") {
							if(keyboard.text[keyboard.text.Length - 1].ToString() != "2") {
								if(keyboard.text[keyboard.text.Length - 1].ToString() != "3") {
									if(keyboard.text[keyboard.text.Length - 1].ToString() != "4") {
										if(keyboard.text[keyboard.text.Length - 1].ToString() != "5") {
											if(keyboard.text[keyboard.text.Length - 1].ToString() != "6") {
												if(keyboard.text[keyboard.text.Length - 1].ToString() != "7") {
													if(keyboard.text[keyboard.text.Length - 1].ToString() != "8") {
														if(keyboard.text[keyboard.text.Length - 1].ToString() != "9") {
															if(keyboard.text.Length > 1) {
																keyboard.text = keyboard.text[keyboard.text.Length - 2].ToString();
															} else {
																keyboard.text = string.Empty;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// While the pad is open, its text overrides number-row input.
				currentAnswer = keyboard.text;
			}
			
			CurrentAnswerText.text = currentAnswer;

			// Products run from 10 to 81, so one digit never matches and waits for a second: for 6
			// x 7, "4" waits, "42" confirms and "43" counts a wrong try.
			if(currentAnswer.Length > 0) {
				if(Convert.ToInt32(currentAnswer) == rand*rand2) {
					restartingWrongAnswer = true;
					StartCoroutine("HandleConfirmedAnswer");
				} else if(currentAnswer.Length >= 2) {
					currentTries += 1;
					restartingWrongAnswer = true;
					StartCoroutine("HandleWrongAnswer");
				}
			}
		}
	}

	public void Init() {
		timeSpentOnScreen = 0;

		keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.DecimalPad);
		keyboard.text = string.Empty;

		currentAnswer = string.Empty;
		CurrentAnswerText.text = currentAnswer;

		restartingWrongAnswer = false;

		Header.text = SaveController.Instance.GetLocalizedText("age_gate_header");
		Body.text = SaveController.Instance.GetLocalizedText("age_gate_body");

		// rand is 4 to 9; rand2 is 2 to 9, or 3 to 9 when rand is 4, so the smallest product is
		// 10.
		rand = UnityEngine.Random.Range(0,6) + 4;
		if(rand != 4) {
			rand2 = UnityEngine.Random.Range(0,8) + 2;
		} else {
			rand2 = UnityEngine.Random.Range(0,7) + 3;
		}
		CurrentQuestion.text = rand2 + " x " + rand + " = ?";
	}

	IEnumerator HandleWrongAnswer() {
		yield return new WaitForSeconds(0.5f);

		// The first and second wrong answers get a new question through Init; the third resets and
		// closes.
		if(currentTries < 3) {
			SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Wrong Answer Retry", "Age Gate", "Tap", timeSpentOnScreen);
			SaveController.Instance.SendDeltaDNAEventOptions("Wrong Answer Retry", "Tap");
			Init();
		} else {
			SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Wrong Answer Close", "Age Gate", "Tap", timeSpentOnScreen);
			SaveController.Instance.SendDeltaDNAEventOptions("Wrong Answer Close", "Tap");
			currentAnswer = string.Empty;
			CurrentAnswerText.text = currentAnswer;
			currentTries = 0;
			keyboard.text = string.Empty;
			keyboard.active = false;
			CloseButtonClicked();
		}
	}
	public void CloseKeyboard() {
		keyboard.active = false;
	}
	public void OpenKeyboard() {
		Debug.Log("OPENING KEYBOARD!");
		// Opens a new pad only when none is showing.
		if(!keyboard.active) {
			keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.DecimalPad);
		}
	}

	IEnumerator HandleConfirmedAnswer() {
		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Correct Answer", "Age Gate", "Tap", timeSpentOnScreen);
		SaveController.Instance.SendDeltaDNAEventOptions("Correct Answer", "Tap");
		
		// After the short wait, the popup closes before the gate is confirmed.
		yield return new WaitForSeconds(0.1f);

		currentAnswer = string.Empty;
		CurrentAnswerText.text = currentAnswer;
		currentTries = 0;
		keyboard.text = string.Empty;
		restartingWrongAnswer = false;
		keyboard.active = false;
		CloseButtonClicked();
		ScreenManager.Instance.ConfirmAgeGatePopup();
	}
}
