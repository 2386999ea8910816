/*
 * Turns input each frame into a one-axis or free direction, applies gravity and jumping, and moves
 * the CharacterController in discrete one-unit steps or continuously. The Ability level unlocks
 * diagonal, continuous and jump movement and scales the body, and finishing Shapes switches the
 * camera to 3D. Each time the rounded position enters a new grid cell, it fires OnCellChanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMovements : MonoBehaviour
{

   public CharacterController controller;

   [SerializeField][Range(0.1f,20)] private float _speed = 6;
   [SerializeField] private float _jumpHeight = 2;
   [SerializeField] private float _gravity = 10;
   float _turnSmoothVelocity;
   [SerializeField][Range(0.05f, 1)] private float _turnSmoothTime = 0.1f;
   [SerializeField] Transform _groundCheck = null;
   [SerializeField] float _groundDistance = 0.4f;
   [SerializeField] LayerMask _groundMask = default;
   [SerializeField] bool _isContinuousUnlocked = false;
   [SerializeField] bool _isDiagonalUnlocked = false;
   [SerializeField] bool _is3dUnlocked = false;
   [SerializeField] bool _isJumpUnlocked = false;
   [SerializeField] Transform _cameraTransform = null;
   [SerializeField] CameraController _cameraController = null;
   [SerializeField] Transform _body = null;
   /// <summary>
   /// Set to (state + 2) / 2 by integer division: Ability levels 0 and 1 give 1, and levels 2 and 3
   /// give 2.
   /// </summary>
   public int NbHarversCells = 1;

   Vector3 _relativeMovement;
   Vector3 _gravityVector = default;
   private int currentCellX;
   private int currentCellY;
   /// <summary>
   /// True while MoveDiscrete runs, so the starts FixedUpdate keeps making return at once instead
   /// of stacking steps.
   /// </summary>
   bool _lockedDiscreteMove = false;

   private void Awake()
   {
       AI.Events.OnGameStarted += Events_OnGameStarted;
   }

   void Events_OnGameStarted()
   {
    transform.localScale = Vector3.one;
   }

   void Start()
   {
       AI.Events.OnCompetencyStateChange += Events_OnCompetencyStateChange;
       // The game starts in 2D: top-down camera, with the cursor unlocked and visible.
       ThirdDimensionUnlocked(false);
   }

   private void OnDestroy()
   {
       AI.Events.OnGameStarted -= Events_OnGameStarted;
       AI.Events.OnCompetencyStateChange -= Events_OnCompetencyStateChange;
   }

   void Events_OnCompetencyStateChange(AICompetencies comp, int old, int state)
   {
       if (comp == AICompetencies.Ability)
       {
           // Example for Ability level 3: 2 cells, body scale 0.7, radius 0.9, and diagonal,
           // continuous and jump movement all unlocked.
           NbHarversCells = (state + 2) / 2;
           _body.localScale = Vector3.one * 0.4f + Vector3.one * 0.1f * state;
           controller.radius = 0.6f + state * 0.1f;
           DiagonalUnlocked(state >= 1);
           ContinuousMoveUnlocked(state >= 2);
           JumpUnlocked(state >= 3);
       }
       // Shapes switches to 3D only once its competency reports IsEnded, whatever the new level
       // value is.
       if (comp == AICompetencies.Shapes && AI.CompetencyManager.Competencies[comp].IsEnded)
       {
           ThirdDimensionUnlocked(true);
       }
   }

    private void Update()
    {
        //INPUTS
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        if (_isDiagonalUnlocked)
        {
            _relativeMovement = new Vector3(horizontal, 0f, vertical);
        }
        else
        {
            // Without diagonals the larger axis wins, and a tie goes to horizontal, so input (1,1)
            // becomes (1,0,0).
            _relativeMovement = Mathf.Abs(horizontal) >= Mathf.Abs(vertical) ? new Vector3(horizontal, 0f, 0f) : new Vector3(0f, 0f, vertical);
        }

        if (_relativeMovement.magnitude > 0.1f)
        {
            // The input angle is offset by the camera yaw, so movement follows the camera. The
            // body turns smoothly, but movement takes the target heading at once.
            float targetAngle = Mathf.Atan2(_relativeMovement.x, _relativeMovement.z) * Mathf.Rad2Deg + _cameraTransform.eulerAngles.y;
            float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref _turnSmoothVelocity, _turnSmoothTime);
            transform.rotation = Quaternion.Euler(0f, angle, 0f);
            
            _relativeMovement = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;
        }

        // Zero stays zero, so no input means no move; a small nonzero input under the 0.1
        // threshold still becomes unit length but does not turn the body.
        _relativeMovement = _relativeMovement.normalized;

        //GRAVITY
        var isGrounded = Physics.CheckSphere(_groundCheck.position, _groundDistance, _groundMask);
        // A small fixed downward speed keeps the controller pressed to the ground instead of
        // letting the fall speed keep growing.
        if (isGrounded && _gravityVector.y < 0)
        {
            _gravityVector.y = -0.5f;
        }

        if (_isJumpUnlocked && isGrounded && Input.GetButtonDown("Jump"))
        {
            // Launch speed is sqrt(2gh): with height 2 and gravity 10 this is sqrt(40), about
            // 6.32.
            _gravityVector.y = Mathf.Sqrt(_jumpHeight * -2f * -_gravity);
        }
        _gravityVector.y += -_gravity * Time.deltaTime;

        // Adding 0.5 before flooring rounds to the nearest cell, so x 2.6 gives cell 3 and x 2.4
        // gives cell 2.
        int newCellX = Mathf.FloorToInt(transform.position.x + 0.5f);
        int newCellY = Mathf.FloorToInt(transform.position.z + 0.5f);

        if(currentCellX != newCellX || currentCellY != newCellY)
        {
            currentCellX = newCellX;
            currentCellY = newCellY;
            // The cell fields start at 0, so the first event fires when the player leaves cell
            // (0,0).
            AI.Events.Fire_OnCellChanged(currentCellX, currentCellY);
        }
    }

    void FixedUpdate()
    {
        // In discrete mode a coroutine starts every fixed step while there is input, and the lock
        // inside lets only one run. With no input, the else branch still applies gravity with zero
        // movement.
        if (!_isContinuousUnlocked && _relativeMovement != Vector3.zero)
        {
            StartCoroutine(MoveDiscrete());
        }
        else
        {
        controller.Move(_relativeMovement * Time.fixedDeltaTime * _speed);
        // Inside FixedUpdate, Time.deltaTime returns the fixed step.
        controller.Move(_gravityVector * Time.deltaTime);
        }
    }

    IEnumerator MoveDiscrete()
    {
        if (_lockedDiscreteMove)
            yield break;

        _lockedDiscreteMove = true;
        var mov = _relativeMovement;
        // The normalised direction is split over five frames, so each step covers one unit. The
        // wait of 1/_speed seconds (about 0.17 s at speed 6) then sets the step rate.
        float nbframes = 5;
        for (int i = 0; i < nbframes; i++)
        {
            controller.Move(mov / nbframes);
            controller.Move(_gravityVector * Time.deltaTime / nbframes);
            yield return null;
        }
        yield return new WaitForSeconds(1 / _speed);
        _lockedDiscreteMove = false;
    }

    public void DiagonalUnlocked(bool isUnlocked)
    {
        _isDiagonalUnlocked = isUnlocked;
    }

    public void ContinuousMoveUnlocked(bool isUnlocked)
    {
        _isContinuousUnlocked = isUnlocked;
    }

    public void ThirdDimensionUnlocked(bool isUnlocked)
    {
        _is3dUnlocked = isUnlocked;
        _cameraController.UpdateIs3D(isUnlocked);
        // The cursor is locked first; in 2D it is unlocked again and stays visible, while in 3D it
        // stays locked and hidden.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = !isUnlocked;
        if (!isUnlocked)
        {
            Cursor.lockState = CursorLockMode.None;
            _cameraController.enabled = false;
            _cameraController.enabled = true;
        }

    }
    public void JumpUnlocked(bool isUnlocked)
    {
        _isJumpUnlocked = isUnlocked;
    }

    public void SetSpeed(float speed)
    {
        _speed = speed;
    }

}
