/*
 * Builds one unit's lesson path from an ordered list of components (nodes, gates, finish flag) and
 * decides how far along it the student may go. Initialize collects the LessonNodes, assigns the
 * unit's lessons to them (hiding extra nodes), then traverses without animation. UnlockSequence
 * plays a camera-focused gate opening after a lesson and then traverses again, and CheckArea
 * returns the gate after a node whose lesson is passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.View;

namespace TORLAVAN.Islands
{
	public class LessonStructure : MonoBehaviour {

		[SerializeField]
		private List<LessonStructureComponent> components;

		List<LessonNode> nodes = new List<LessonNode>();
		/// <summary>
		/// Node indices, last entry first, that are hidden when a unit has fewer lessons than
		/// nodes.
		/// </summary>
		List<int> fillOrder = new List<int>(){0,9,5,2,7,3,8,4,1,6};

		[SerializeField]
		private GameObject nodeReplacementPrefab;

		private UnitVO unit;

		public FinishFlagController Finish
		{
			get
			{
				// Scans backwards, so the last finish flag in the list is returned.
				for (int i = components.Count - 1; i >= 0; i--)
				{
					var flag = components[i] as FinishFlagController;
					if (flag != null)
					{
						return flag;
					}
				}
				return null;
			}
		}

		public LessonGateController LastGate
		{
			get { return components.LastOrDefault(x => x is LessonGateController) as LessonGateController; }
		}

		public void Initialize(UnitVO unit)
		{
			this.unit = unit;
			for (int i = 0; i < components.Count; i++)
			{
				var lessonNode = components[i] as LessonNode;
				if (lessonNode != null)
				{
					nodes.Add(lessonNode);
				}
			}
			MatchLessonsToNodes(unit);
			Traverse(false);
		}

		private void MatchLessonsToNodes(UnitVO unit)
		{
			var lessons = unit.lessons;
			var normalNodes = new List<LessonNode>(nodes);
			var hiddenNodes = new List<LessonNode>();
			// Indices beyond the node count are dropped first, e.g. with 6 nodes the order becomes
			// 0,5,2,3,4,1.
			for (int i = fillOrder.Count - 1; i >= 0; i--)
			{
				if (fillOrder[i] >= nodes.Count)
				{
					fillOrder.RemoveAt(i);
				}
			}

			// With 10 nodes and 7 lessons, this hides nodes 6, 1 and 4 (the entries at positions
			// 9, 8, 7); the remaining seven take lessons 0 to 6 in component order.
			for (int i = fillOrder.Count - 1; i >= lessons.Count; i--)
			{
				var node = nodes[fillOrder[i]];
				normalNodes.Remove(node);
				hiddenNodes.Add(node);
			}

			// If there are more lessons than nodes, only as many lessons as there are nodes are
			// assigned.
			for (int i = 0; i < normalNodes.Count; i++)
			{
				normalNodes[i].Setup(lessons[i]);
			}

			for (int i = 0; i < hiddenNodes.Count; i++)
			{
				var component = hiddenNodes[i];
				var pos = component.transform.position;
				var rot = component.transform.rotation;
				component.gameObject.SetActive(false);

				if (nodeReplacementPrefab != null)
				{
					GameObject.Instantiate(nodeReplacementPrefab, pos, rot);
				}
			}
		}

		private void Traverse(bool playAnimation)
		{
			// Components are traversed in order while this flag stays true; the first false result
			// stops every later component from being traversed.
			bool miniGateSequenceBlocked = true;
			var gate = LastGate;
			bool finished = StudentProgressProxy.instance.IsUnitPassed(unit);
			for (int i = 0; i < components.Count; i++)
			{
				var component = components[i];
				if (miniGateSequenceBlocked)
				{
					// this is to evaluate all the lesson nodes first because we don't want to open an unfinished mini-sequence if the last lesson is open
					// if a previous lesson is locked and the last lesson is unlocked, we don't want to open the final gateArea until the previous lesson is complete
					if (gate != null && component == gate)
					{
						// The last gate opens only when the whole unit is passed, and a passed
						// unit also lets traversal continue past it.
						miniGateSequenceBlocked = finished;
						if (finished)
						{
							component.Traverse(playAnimation);
						}
					}
					else
					{
						miniGateSequenceBlocked = component.Traverse(playAnimation);
					}
				}
			}
		}

		public void UnlockSequence(IslandSceneController controller, LessonVO lesson, Action onComplete)
		{
			// Stopping one short of the end keeps the i + 1 lookup in range; a sequence starts
			// only when the matching node is directly followed by a gate.
			for (int i = 0; i < components.Count - 1; i++)
			{
				var node = components[i] as LessonNode;
				if (node != null && node.Lesson == lesson)
				{
					var next = components[i + 1] as LessonGateController;
					if (next != null)
					{
						StartCoroutine(RoutineUnlockSequence(controller, next, onComplete));
					}
				}
			}
		}

		private IEnumerator RoutineUnlockSequence(IslandSceneController controller, LessonGateController gate, Action onComplete)
		{
			// Timed steps: focus the camera on the gate and wait 1.1 s, open it and wait for its
			// longest clip plus 0.2 s, release focus, wait 1 s, then call back and re-traverse
			// without animation.
			gate.CloseVisualImmediately();
			yield return new WaitForSeconds(0.2f);
			controller.DeselectArea();
			controller.cameraController.SetCameraHardFocus(gate);
			yield return new WaitForSeconds(1.1f);

			float unlockTime = gate.Open(true);
			AudioProxy.instance.Play("IslandLessonUnlocked", "Interface");
			yield return new WaitForSeconds(unlockTime + 0.2f);

			controller.cameraController.RemoveCameraHardFocus();
			yield return new WaitForSeconds(1.0f);
			onComplete();
			Traverse(false);
		}

		public LessonGateController CheckArea(LessonNode area)
		{
			LessonGateController gateArea = null;
			// A null result means the node's lesson isn't passed, the node is last, or the next
			// component isn't a gate.
			if (area.Traverse(false))
			{
				int index = components.IndexOf(area) + 1;
				if(index < components.Count)
				{
					gateArea = components[index] as LessonGateController;
				}
			}
			return gateArea;
		}

		public List<LessonNode> GetNodesInOrder()
		{
			// Returns the internal list itself, in component order and including hidden nodes.
			return nodes;
		}
	}
}
