/*
 * Stretches a GridLayoutGroup's cells so the constrained columns or rows fill this RectTransform,
 * and recomputes after the screen width changes. The coroutine forces a canvas update and waits
 * for the end of the frame so the rect size is current, then derives the cell width or height from
 * the constraint count, optionally sizing the other axis too.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DynamicGridCellSize : MonoBehaviour
{
  [SerializeField]
  private GridLayoutGroup grid;
  [SerializeField]
  private bool forceMatchOppositeConstraint;
  [SerializeField]
  private float oppositeConstraintSizeFactor = 1f;

  /// <summary>
  /// -1 never matches a screen width. Since it is set only at the end of the coroutine, Update
  /// starts another coroutine each frame until one finishes.
  /// </summary>
  private int width = -1;
  private RectTransform trans;

  private float cellWidth;
  private float cellHeight;

  public void Awake()
  {
    trans = GetComponent<RectTransform>();
    StartCoroutine(UpdateGrid());
  }

  public void Update()
  {
    if( width != Screen.width )
    {
      StartCoroutine(UpdateGrid());
    }
  }

  private IEnumerator UpdateGrid()
  {
    Canvas.ForceUpdateCanvases();

    yield return new WaitForEndOfFrame();
    
    GridLayoutGroup.Constraint constraint = grid.constraint;

    cellWidth = grid.cellSize.x;
    cellHeight = grid.cellSize.y;

    if( constraint == GridLayoutGroup.Constraint.FixedColumnCount )
    {
      FixColumnConstraint( grid.constraintCount );
      if( forceMatchOppositeConstraint )
      {
        // The factor is used as a count, so 1 makes a cell the full inner height and 2 fits two
        // rows.
        FixRowConstraint( oppositeConstraintSizeFactor );
      }
    }
    else if ( constraint == GridLayoutGroup.Constraint.FixedRowCount )
    {
      FixRowConstraint( grid.constraintCount );
      if( forceMatchOppositeConstraint )
      {
        FixColumnConstraint(oppositeConstraintSizeFactor);
      }
    }

    grid.cellSize = new Vector2( cellWidth, cellHeight );
    width = Screen.width;
  }

  private void FixColumnConstraint( float constraintCount )
  {
    // e.g. width 1000, 4 columns, spacing 10 and padding 20 on each side: 1000 − 30 − 40 = 930, so
    // each cell is 232.5 wide.
    var totalHorizontalSpacing = (constraintCount - 1) * grid.spacing.x;
    var totalHorizontalSpace = trans.rect.width - totalHorizontalSpacing - grid.padding.left - grid.padding.right;
    cellWidth = totalHorizontalSpace / constraintCount;
  }

  private void FixRowConstraint( float constraintCount )
  {
    var totalVerticalSpacing = (constraintCount - 1) * grid.spacing.y;
    var totalVerticalSpace = trans.rect.height - totalVerticalSpacing - grid.padding.top - grid.padding.bottom;    
    cellHeight = totalVerticalSpace / constraintCount;
  }
}
