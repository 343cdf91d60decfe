/*
 * Turns touch input, or mouse input when is_editor is true, into camera panning, pinch or wheel
 * zoom with inertia, and taps and long presses that select a building or unit and drag it across
 * integer grid cells. Update runs the camera handlers (Began, Ended, Moved) first, then the select
 * checker, then the object-move checker. These share fields such as before_pos, move_vec,
 * zoom_value, is_pressed, is_moved and is_object_move, so their call order matters. Screen
 * positions become cells by raycasting onto layer 10 and rounding the hit's x and z. Coroutines
 * are started by name so that later StopCoroutine calls can cancel them. They ease the zoom back
 * inside its limits, carry motion on after release, and keep the building camera matched to the
 * main camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;

public class GameMainManager : MonoBehaviour
{
    /// <summary>
    /// Orthographic camera that every pan and zoom acts on. cameraZoom clamps its orthographicSize
    /// between min_camera_size - 1 and max_camera_size.
    /// </summary>
    public Camera _mainCamera;
    /// <summary>
    /// Copied from _mainCamera every frame by ResizeSubCamera, so it never needs its own pan or
    /// zoom handling.
    /// </summary>
    public Camera _buildingCamera;
    /// <summary>
    /// Parent transform for the map prefab instantiated in Start.
    /// </summary>
    public Transform _ground;
    /// <summary>
    /// Materials whose alpha fadeInMapGrid and fadeOutMapGrid tween together under the "GridFade"
    /// id.
    /// </summary>
    public List<Material> _mapGridLineMat = new List<Material>();

    // Grid Size Settings
    public GameObject _map;
    public GameObject _mapGrid;
    public GameObject _mapGridLine;

    /// <summary>
    /// Snapshot taken by TouchInput each frame. TouchBegan, TouchEnded and TouchMoved read this
    /// array rather than Input.touches, so TouchInput must run first.
    /// </summary>
    private Touch[] touches;            // 현재 입력된 터치를 담아주는 배열
    /// <summary>
    /// The mouse path also uses this as the last mouse position.
    /// </summary>
    private Vector2 before_pos;         // 멀티터치 두 지점의 시작 위치
    private Vector2 after_pos;          // 멀티터치 두 지점의 나중 위치
    private float before_zoom;         // 멀티터치 두 지점의 시작 줌 위치
    private float after_zoom;          // 멀티터치 두 지점의 나중 줌 위치
    public Vector2 click_pos;           // 클릭 포인트
    /// <summary>
    /// Screen-space centroid change in pixels for the last processed frame. Release handlers reuse
    /// it as the starting velocity of cameraMoveInteria.
    /// </summary>
    private Vector2 move_vec;           // 이동하는 벡터 량
    /// <summary>
    /// Change in average finger spread in pixels, or the wheel delta. A positive value shrinks
    /// orthographicSize, which zooms in.
    /// </summary>
    private float zoom_value;          // 줌이 되는 량
    /// <summary>
    /// A value of 0 means no gesture is initialised. TouchBegan only sets up a gesture while it is
    /// 0, and TouchMoved rebases whenever the finger count differs from it.
    /// </summary>
    private int touch_cnt;             // 이전 터치 수
    /// <summary>
    /// While true, TouchMoved does nothing. TouchBegan clears it unless the touch starts over UI.
    /// </summary>
    private bool touch_ended = true;   // 터치가 끝났는지
    private bool is_mouse;             // 마우스가 유효할 수  있는지
    private bool is_wheel;             // 마우스 휠이 유효할 수 있는지
    private int touch_on_cnt;          // On 터치 수
    private int touch_off_cnt;           // Off 터치 수
    private Vector2 before_click_vec;  // 시작 클릭 포인트
    private Vector2 after_click_vec;   // 끝 클릭 포인트
    /// <summary>
    /// True while a press may still become a click or long press. It is cleared once either fires,
    /// after 20 pixels of travel, or when no finger is down.
    /// </summary>
    private bool is_pressed;           // 클릭 여부
    /// <summary>
    /// Time.time at the start of the press, compared against 0.5 s for a long press.
    /// </summary>
    private float time_temps;           // 초기 시간값
    private float click_distance;      // 클릭 거리
    /// <summary>
    /// cameraZoom lets the size dip to 3 (min - 1). LimitChecker and MouseEnded then ease it back
    /// to 4.
    /// </summary>
    private float max_camera_size = 17f;    // 맥스 줌
    private float min_camera_size = 4f;     // 민 줌
    /// <summary>
    /// Pan bounds recomputed from the current zoom in cameraMove.
    /// </summary>
    private float from_center_x;        // x 방향 이동 좌표
    private float from_center_y;        // y 방향 이동 좌표
    private float camera_speed_calc;    // 카메라 스피드 계산

    // Public Value
    public float move_speed = 0.062f;       // 카메라 이동 거리 계수
    /// <summary>
    /// Recomputed from g.original_screen_size.x / 640, so a width of 1280 gives 2.
    /// </summary>
    private float zoom_speed = 4.5f;       // 카메라 줌 거리 계수

    // Building Check
    public RaycastHit hit;              // 레이
    /// <summary>
    /// Result of the latest layer-11 raycast, used to test whether the pointer is on the selected
    /// object.
    /// </summary>
    private RaycastHit building_hit;    // 건물 레이
    /// <summary>
    /// Set once a drag has put the selected object into move mode. While it is true, long presses
    /// are not handled. It is cleared only when objectMoveEnded finishes on a valid spot outside
    /// add_mode.
    /// </summary>
    public bool is_moved;               // 건물 이동시 호출되었는지 체크
    /// <summary>
    /// True while a press that began on the selected object is dragging it. It gates objectMove and
    /// freezes camera panning.
    /// </summary>
    public bool is_object_move;         // 이동인지
    private Vector2 move_start_cell;    // 시작위치
    public bool[] over_fingerid = new bool[5];
    private Vector2 move_cur_cell;      // 현재위치
    /// <summary>
    /// Offset from the object's anchor cell to the grabbed cell. Grabbing cell (5,3) of a building
    /// whose move_cell_pos is (4,2) gives (1,1), so dragging to (8,6) places it at (7,5).
    /// </summary>
    private Vector2 object_cell_gap;    // 건물선택 위치 - 초기선택위치
    /// <summary>
    /// Candidate for objectSelectChecker. Every exit of that method resets it to null, so only a
    /// value set before the next call overrides the raycast.
    /// </summary>
    public GameObject hit_obj;
    /// <summary>
    /// Holds the old selection only while objectSelectChecker swaps to a new one.
    /// </summary>
    public GameObject before_select_object;
    public GameObject select_object;

    /* Tween Setting Value */
    public float canvas_tween_time = 0.2f;
    /// <summary>
    /// The grid fades last bldg_tween_time * 1.5, which is 0.45 s by default.
    /// </summary>
    public float bldg_tween_time = 0.3f;
    public float ui_tween_time = 0.5f;

    /* 에디터 설정 */
    public bool is_editor = false;
    public bool cc_open;
    public bool cc_broken;
    /// <summary>
    /// While true, clicks and long presses are ignored, and a finished drag leaves the object in
    /// move mode.
    /// </summary>
    public bool add_mode;

    void Awake()
    {
        // Registers this component in g.gmm, so the g.gmm.* reads below reach this component's own
        // fields while that assignment holds.
        g.gmm = this;
        is_editor = false;
        move_speed = 0.05f;
        // Zoom speed scales with the reference width: 640 gives 1, 1280 gives 2.
        zoom_speed = g.original_screen_size.x / 640;
    }

    void Start()
    {
        Debug.Log("ScreenSize = " + Screen.width + ", " + Screen.height);
        Debug.Log("ResolutionSize = " + g.original_screen_size.x + ", " + g.original_screen_size.y);

        // The existing map is destroyed before a new one is instantiated, so only one map sits
        // under _ground.
        if (g.gmm._map != null)
        {
            Destroy(g.gmm._map);
        }

        if (g.gl != null)
        {
            // The prefab name comes from BaseIndex: a BaseIndex of 2 loads Prefabs/Map/Map_2.
            _map = Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Map/Map_{0}", g.gl.BaseIndex)));
            _map.transform.SetParent(_ground);
            g.gl.UpdateAvailableCell();
        }
        
        if (g.gmui != null)
        {
            g.gmui.updateDirectionLight();
        }

        // Started by name so that LimitChecker, TouchBegan and MouseBegan can stop it by name when
        // the user takes over.
        StartCoroutine("cameraZoomFocus", max_camera_size);
        StartCoroutine("ResizeSubCamera");

        // 튜토리얼 체크
        if (g.gl == null)
        {
            return;
        }
        // Also reset by TouchInput on every frame with a finger down.
        g.gl.DisconnectedTime = 0;
        // The tutorial only runs while TutorialDone is 0. If it is off, the TutorialVC prefab is
        // spawned. If it is on at index 33, it jumps to 39. Otherwise it resumes at the stored
        // index.
        if (g.gl.TutorialDone == 0)
        {
            if (!g.gl.TutorialOn)
            {
                /** 초기 실행 이후 (또는 무슨 이유로 튜토리얼이 off 된 경우) 시작/종료를 판단하는 VC, 튜토리얼 화면 이전 */
                Instantiate(Resources.Load<GameObject>("Prefabs/Misc/TutorialVC"));
            }
            /** 재시작 튜토리얼 로직 시작 */
            else if (g.gl.TutorialOn && g.gl.TutorialIdx == 33) 
            {
                g.gl.TutorialIdx = 39;
                g.tutorial.updateView();
            }
            else
            {
                g.tutorial.updateView();
            }
        }
    }
    
    public void moveSpeed(float value)
    {
        // The value is added, so 0.05 plus 0.01 gives 0.06.
        move_speed += value;
        Debug.Log("moveSpeed = " + move_speed);
    }

    void Update()
    {
        // On the touch path, TouchEnded runs before TouchMoved, so inertia starts from the
        // move_vec and zoom_value of the previous frame's movement. Selection runs after the
        // camera handlers.
        if (is_editor)
        {
            MouseBegan();
            MouseMoved();
            MouseEnded();

            MouseSelectChecker();
            MouseObjectMoveChecker();
        }
        else
        {
            // 터치 입력 확인
            TouchInput();
            TouchBegan();
            TouchEnded();
            TouchMoved();

            TouchSelectChecker();
            TouchObjectMoveChecker();
        }
    }

    // 건물 선택 확인 (Editor)
    private void MouseSelectChecker()
    {
        // A press counts only when it starts off UI and the layer-10 ray hits something. It is
        // dropped after 20 pixels of travel, fires a long press after 0.5 s, or fires a click if
        // released sooner.
        if (!is_pressed && Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            // Called for its side effect of filling hit; the returned cell is not used.
            ScreenToCellPoint(Input.mousePosition);
            if (hit.collider == null || hit.collider.gameObject == null)
            {
                return;
            }

            before_click_vec = after_click_vec = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            click_distance = 0;
            time_temps = Time.time;
            is_pressed = true;
        }
        
        if (is_pressed && Input.GetMouseButton(0))
        {
            after_click_vec = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            click_distance = Vector2.Distance(before_click_vec, after_click_vec);
        }

        // Moving from (100,100) to (112,116) is exactly 20 pixels and cancels the press, leaving
        // the drag to the camera.
        if (is_pressed && click_distance >= 20)
        {
            is_pressed = false;
        }

        // 길게 누르기
        if (is_pressed && Time.time - time_temps > 0.5f)
        {
            // A drag already in move mode suppresses the long-press handler, but the press is
            // still cleared so it cannot fire later.
            if (!is_moved)
            {
                click_pos = Input.mousePosition;
                onLongClickEvent();
            }
            
            is_pressed = false;
        }

        // 클릭
        if (is_pressed && Input.GetMouseButtonUp(0))
        {
            click_pos = Input.mousePosition;
            onClickEvent();
            is_pressed = false;
        }
    }

    // 건물 선택 확인 (Mobile)
    private void TouchSelectChecker()
    {
        // With no finger down, nothing can still be pending.
        if (Input.touchCount <= 0)
        {
            is_pressed = false;
            return;
        }
        
        // Only finger 0 is tracked. Both the per-finger and the default UI checks must be false.
        if (!is_pressed && Input.GetTouch(0).phase == TouchPhase.Began)
        {
            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) || EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            ScreenToCellPoint(Input.GetTouch(0).position);
            if (hit.collider == null || hit.collider.gameObject == null)
            {
                return;
            }

            before_click_vec = after_click_vec = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
            click_distance = 0;
            time_temps = Time.time;

            is_pressed = true;
        }

        if (is_pressed)
        {
            // Distance is updated only on Moved or Stationary. On the Ended frame the last
            // distance is kept.
            if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary)
            {
                after_click_vec = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
                click_distance = Vector2.Distance(before_click_vec, after_click_vec);
            }
        }

        if (is_pressed && click_distance >= 20)
        {
            is_pressed = false;
        }

        // 길게 누르기
        if (is_pressed && Time.time - time_temps > 0.5f)
        {
            if (!is_moved)
            {
                click_pos = Input.GetTouch(0).position;
                onLongClickEvent();
            }
            is_pressed = false;
        }

        if (is_pressed)
        {
            // A tap fires on finger 0's Ended phase, before 0.5 s has passed.
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                click_pos = Input.GetTouch(0).position;
                onClickEvent();
                is_pressed = false;
            }
        }
    }

    // 화면 위치값 -> 셀 인덱스로 반환
    public Vector2 ScreenToCellPoint(Vector3 mouse_pos)
    {
        // Rounds the hit point's x and z to the nearest cell, so (3.4, 0, -1.6) gives (3, -2).
        // RoundToInt sends halves to the even integer, so 2.5 gives 2. Callers check hit.collider
        // before trusting the result.
        Ray ray = _mainCamera.ScreenPointToRay(mouse_pos);
        Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 10);  // ray, 저장값, ray거리, 레이어 (1024)
        return new Vector2(Mathf.RoundToInt(hit.point.x), Mathf.RoundToInt(hit.point.z));
    }

    // 월드 위치값 -> 셀 인덱스로 반환
    private Vector2 WorldToCellPoint(Vector3 world_pos)
    {
        // World x and z become the cell's x and y.
        return new Vector2(Mathf.RoundToInt(world_pos.x), Mathf.RoundToInt(world_pos.z));
    }

    // 셀 인덱스 -> 월드 좌표로 반환
    private Vector3 CellToWorldPoint(Vector2 cell_pos)
    {
        // Inverse of WorldToCellPoint, with height fixed at 0.
        return new Vector3(cell_pos.x, 0, cell_pos.y);
    }

    private void LimitChecker()
    {
        // At or past a limit, zoom inertia is replaced by easing back to that limit. At max size
        // the camera is also recentred, because cameraMove's pan bounds shrink to 0 there.
        StopCoroutine("cameraZoomFocus");
        if (_mainCamera.orthographicSize <= min_camera_size)
        {
            StopCoroutine("cameraZoomInteria");
            StartCoroutine("cameraZoomFocus", min_camera_size);
        }
        else if (_mainCamera.orthographicSize >= max_camera_size)
        {
            StopCoroutine("cameraZoomInteria");
            StartCoroutine("cameraZoomFocus", max_camera_size);
            _mainCamera.transform.localPosition = Vector3.zero;
        }
    }

    // Touch값 확인
    private void TouchInput()
    {
        // With no finger down, gesture state is reset so the next TouchBegan initialises from
        // scratch. Any finger down resets g.gl.DisconnectedTime.
        touches = Input.touches;            // 터치 카운트

        if (touches.Length < 1)
        {         // 터치 끝
            before_pos = Vector2.zero;
            after_pos = Vector2.zero;
            before_zoom = 0;
            after_zoom = 0;
            touch_cnt = 0;
        }
        else
        {
            g.gl.DisconnectedTime = 0;
        }
    }

    // 터치 끝
    private void TouchEnded()
    {
        if (touches.Length < 1)
        {
            return;
        }

        // Fingers in Began, Moved or Stationary count as on. Ended or Canceled fingers count as
        // off.
        touch_off_cnt = 0;
        touch_on_cnt = 0;
        for (int i = 0; i < touches.Length; i++)
        {
            if (touches[i].phase == TouchPhase.Began || touches[i].phase == TouchPhase.Moved || touches[i].phase == TouchPhase.Stationary)
            {
                touch_on_cnt++;
            }
            else
            {
                touch_off_cnt++;
            }
        }

        // Off의 카운트가 없을 시
        if (touch_off_cnt <= 0)
        {
            return;
        }

        // 손가락 계수
        if (touch_on_cnt == 1)
        {
            StartCoroutine("cameraZoomInteria", zoom_value);
        }
        else if (touch_on_cnt == 0 && touch_off_cnt == 1)
        {
            if (move_vec.x == 0 && move_vec.y == 0)
            {
                touch_ended = true;
            }
            else
            {
                StartCoroutine("cameraMoveInteria", move_vec);
            }
        }
        else if (touch_on_cnt == 0 && touch_off_cnt == 2)
        {
            Debug.Log(move_vec.x + ", " + move_vec.y);
            Debug.Log("zoom = " + zoom_value);
            // When both of two fingers lift together, touch_ended is set if movement or zoom is
            // small. Both inertia coroutines still start, and each stops at once below its own
            // threshold (1 pixel or 0.01).
            if (Mathf.Abs(move_vec.x) <= 0.5f && Mathf.Abs(move_vec.y) <= 0.5f)
            {
                touch_ended = true;
            }
            else if (Mathf.Abs(zoom_value) <= 0.5f)
            {
                touch_ended = true;
            }

            StartCoroutine("cameraMoveInteria", move_vec);
            StartCoroutine("cameraZoomInteria", zoom_value);
        }
        // Runs whenever any finger lifted, even if no branch above matched.
        LimitChecker();
    }

    // 터치 시작
    private void TouchBegan()
    {
        if (touches.Length < 1)
        {
            return;
        }

        // A gesture starting on UI is not initialised, so touch_cnt stays 0 and TouchMoved ignores
        // it.
        if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) || EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        touch_ended = false;

        // Initialises only at the start of a gesture. Running camera coroutines are stopped so the
        // finger takes over.
        if (touch_cnt == 0 && touches.Length > 0)
        {
            StopCoroutine("cameraMoveInteria");
            StopCoroutine("cameraZoomInteria");
            StopCoroutine("cameraZoomFocus");
            StopCoroutine("cameraMoveLimit");

            // 터치 수를 갱신
            touch_cnt = touches.Length;
            Debug.Log("초기 터치 카운트 = " + touch_cnt);

            // 각 터치 지점 계수만큼 더해준 후
            Vector2 vec_temp = new Vector2(0, 0);     // 변수
            for (int i = 0; i < touches.Length; i++)
            {
                vec_temp = new Vector2(vec_temp.x + touches[i].position.x, vec_temp.y + touches[i].position.y);
            }
            // 평균값 계산하여 터치 포인트를 중심으로
            before_pos = new Vector2(vec_temp.x / touches.Length, vec_temp.y / touches.Length);

            // 터치가 2개 이상일 경우
            if (touches.Length >= 2)
            {
                // 터치 지점과 평균값의 거리를 계산하여 초기값 설정
                for (int i = 0; i < touches.Length; i++)
                {
                    before_zoom += Vector2.Distance(before_pos, touches[i].position);
                }
                // For fingers at (100,200) and (300,200), the centroid is (200,200) and the spread
                // is (100 + 100) / 2 = 100, starting from the 0 that TouchInput left.
                before_zoom = before_zoom / touches.Length;
            }
        }
    }

    // 드래그
    private void TouchMoved()
    {
        if (touches.Length < 1 || touch_ended)
        {
            return;
        }

        // While the selected object is being dragged, the camera stays still.
        if (g.gmm.select_object != null && is_object_move)
        {
            return;
        }

        after_pos = new Vector2(0, 0);
        move_vec = new Vector2(0, 0);
        zoom_value = 0;
        after_zoom = 0;
        for (int i = 0; i < touches.Length; i++)
        {
            after_pos = new Vector2(after_pos.x + touches[i].position.x, after_pos.y + touches[i].position.y);
        }

        // 멀티 터치일 시
        if (touches.Length >= 2)
        {
            for (int i = 0; i < touches.Length; i++)
            {
                // Spread is measured from the current centroid: the position sum divided by the
                // finger count.
                after_zoom += Vector2.Distance(after_pos / touches.Length, touches[i].position);
            }
        }

        // touch_cnt is still 0 when TouchBegan skipped the gesture, for example after a start over
        // UI, so nothing pans or zooms for that gesture.
        if (touch_cnt <= 0 || touches.Length <= 0)
        {
            Debug.Log("t-,.-t");
            return;
        }
        else
        {
            // 터치 수가 예전 카운트와 같을 때
            if (touch_cnt == touches.Length)
            {
                // 평균값 계산
                after_pos = new Vector2(after_pos.x / touches.Length, after_pos.y / touches.Length);
                // 해당 지점으로 이동하는 벡터 갱신
                move_vec = new Vector2(after_pos.x - before_pos.x, after_pos.y - before_pos.y);
                after_zoom = after_zoom / touches.Length;

                // 줌 계산
                zoom_value = after_zoom - before_zoom;
            }
            // 터치 수가 상이할 때
            else if (touch_cnt != touches.Length)
            {
                // A finger was added or removed, so both baselines jump to the current centroid
                // and spread. move_vec and zoom_value stay 0 this frame and the camera does not
                // leap.
                Debug.Log("change");
                before_pos = new Vector2(after_pos.x / touches.Length, after_pos.y / touches.Length);
                after_pos = new Vector2(after_pos.x / touches.Length, after_pos.y / touches.Length);
                before_zoom = after_zoom / touches.Length;
                after_zoom = after_zoom / touches.Length;
            }
        }
        
        // This frame's values become the baseline for the next frame.
        before_pos = after_pos;
        before_zoom = after_zoom;
        cameraZoom(zoom_value);
        cameraMove(move_vec);
        touch_cnt = touches.Length;
    }
    
    // 마우스 끝
    private void MouseEnded()
    {
        // Releasing after a mouse drag carries on with pan inertia.
        if (is_mouse && Input.GetMouseButtonUp(0))
        {
            StartCoroutine("cameraMoveInteria", move_vec);
            is_mouse = false;
        }
        if (is_wheel)
        {
            // Once the wheel stops, a zoom past either limit eases back, and the camera recentres
            // at max.
            if (Input.mouseScrollDelta.y == 0)
            {
                if (_mainCamera.orthographicSize <= min_camera_size)
                {
                    StartCoroutine("cameraZoomFocus", min_camera_size);
                }
                else if (_mainCamera.orthographicSize >= max_camera_size)
                {
                    StartCoroutine("cameraZoomFocus", max_camera_size);
                    _mainCamera.transform.localPosition = Vector3.zero;
                }
                is_wheel = false;
            }
        }
    }

    // 마우스 시작
    private void MouseBegan()
    {
        // A press off UI starts a pan: camera coroutines stop and the start point is recorded.
        if (!is_mouse && Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            StopCoroutine("cameraMoveInteria");
            StopCoroutine("cameraZoomInteria");
            StopCoroutine("cameraZoomFocus");
            StopCoroutine("cameraMoveLimit");
            before_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            is_mouse = true;
        }
    }

    // 마우스 드래그
    private void MouseMoved()
    {
        if (g.gmm.select_object != null && is_object_move)
        {
            return;
        }

        // Pans by the per-frame mouse delta, with before_pos advancing each frame.
        if (is_mouse && Input.GetMouseButton(0))
        {
            after_pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            move_vec = new Vector2(after_pos.x - before_pos.x, after_pos.y - before_pos.y);
            before_pos = after_pos;
            cameraMove(move_vec);
        }

        // 마우스 휠 작동시 줌 작동
        if (Input.mouseScrollDelta.y != 0)
        {
            StopCoroutine("cameraZoomFocus");
            zoom_value = Input.mouseScrollDelta.y;
            cameraZoom(zoom_value);
            is_wheel = true;
        }
    }

    // 클릭 시 이벤트
    private void onClickEvent()
    {
        // objectSelectChecker reads hit from the latest ScreenToCellPoint raycast.
        if (g.gmm.add_mode)
        {
            return;
        }
        
        g.gmm.objectSelectChecker();
    }

    private void onLongClickEvent()
    {
        if (g.gmm.add_mode)
        {
            return;
        }
        
        // A long press on the already-selected object first clears is_object_move, then runs the
        // same selection check as a click. If something is still selected afterwards, a drag is
        // armed from the current cell.
        if (is_editor) 
        {
            Ray building_ray = _mainCamera.ScreenPointToRay(Input.mousePosition);
            Physics.Raycast(building_ray, out building_hit, Mathf.Infinity, 1 << 11);     // 건물 레이저
            if (building_hit.collider != null)
            {
                if (building_hit.collider.gameObject == g.gmm.select_object)
                {
                    is_object_move = false;
                }
            }

            g.gmm.objectSelectChecker();
            if (g.gmm.select_object != null)
            {
                objectMoveBegan();
                move_start_cell = ScreenToCellPoint(Input.mousePosition);
            }
        }
        else
        {
            Ray building_ray = _mainCamera.ScreenPointToRay(Input.GetTouch(0).position);
            Physics.Raycast(building_ray, out building_hit, Mathf.Infinity, 1 << 11);     // 건물 레이저
            if (building_hit.collider != null)
            {
                if (building_hit.collider.gameObject == g.gmm.select_object)
                {
                    is_object_move = false;
                }
            }

            g.gmm.objectSelectChecker();
            if (g.gmm.select_object != null)
            {
                objectMoveBegan();
                move_start_cell = ScreenToCellPoint(Input.GetTouch(0).position);
            }
        }
    }

    private void MouseObjectMoveChecker()
    {
        // Only acts when something is selected. A press off UI arms a drag; holding and releasing
        // continue or end it only if the press landed on the selected object.
        if (g.gmm.select_object == null)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            objectMoveBegan();
        }

        if (Input.GetMouseButton(0) && is_object_move)
        {
            objectMove();
        }

        if (Input.GetMouseButtonUp(0) && is_object_move)
        {
            objectMoveEnded();
        }
    }

    private void TouchObjectMoveChecker()
    {
        if (g.gmm.select_object == null)
        {
            return;
        }

        // Touch counterpart of MouseObjectMoveChecker, using finger 0; a Canceled phase also ends
        // the drag.
        if (Input.touchCount < 1)
        {
            return;
        }

        if (Input.GetTouch(0).phase == TouchPhase.Began)
        {
            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) || EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            objectMoveBegan();
        }

        if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary)
        {
            if (is_object_move)
            {
                objectMove();
            }
        }

        if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
        {
            if (is_object_move)
            {
                objectMoveEnded();
            }
        }
    }

    private void objectMoveBegan()
    {
        Ray building_ray;

        // The start and current cells both take the press cell, so objectMove can detect the first
        // cell change.
        if (is_editor)
        {
            move_start_cell = move_cur_cell = ScreenToCellPoint(Input.mousePosition);
            building_ray = _mainCamera.ScreenPointToRay(Input.mousePosition);
        }
        else
        {
            move_start_cell = move_cur_cell = ScreenToCellPoint(Input.GetTouch(0).position);
            building_ray = _mainCamera.ScreenPointToRay(Input.GetTouch(0).position);
        }
        Physics.Raycast(building_ray, out building_hit, Mathf.Infinity, 1 << 11);     // 건물 레이저
        
        if (building_hit.collider != null) 
        {
            // Only a press that lands on the selected object arms the drag, and the gap is
            // measured from that object's move_cell_pos.
            if (building_hit.collider.gameObject == g.gmm.select_object)
            {
                is_object_move = true;

                if (building_hit.collider.gameObject.tag.Contains("Building"))
                {
                    Building building = building_hit.collider.gameObject.GetComponent<Building>();
                    object_cell_gap = move_cur_cell - building.move_cell_pos;
                }
                else if (building_hit.collider.gameObject.tag.Contains("Unit"))
                {
                    Unit unit = building_hit.collider.gameObject.GetComponent<Unit>();
                    object_cell_gap = move_cur_cell - unit.move_cell_pos;
                }
            }
        }
    }

    private void objectMove()
    {
        if (is_editor)
        {
            move_cur_cell = ScreenToCellPoint(Input.mousePosition);
        }
        else
        {
            move_cur_cell = ScreenToCellPoint(Input.GetTouch(0).position);
        }

        if (g.gmm.select_object.tag.Contains("Building"))
        {
            Building building = g.gmm.select_object.GetComponent<Building>();

            // The first move out of the start cell enters move mode once. is_moved keeps this from
            // repeating for the rest of the drag.
            if (!is_moved && !building.is_moving && move_start_cell != move_cur_cell)
            {
                is_moved = true;
                building.setMoveMode();
            }

            if (building.is_moving)
            {
                // The object is moved and its area rechecked only when the target cell changes,
                // not on every frame inside one cell.
                if (move_cur_cell.x - object_cell_gap.x != building.move_cell_pos.x || move_cur_cell.y - object_cell_gap.y != building.move_cell_pos.y)
                {
                    building.moveBuilding(new Vector2(move_cur_cell.x - object_cell_gap.x, move_cur_cell.y - object_cell_gap.y));
                    building.areaCheck();
                }
            }
        }
        else if (g.gmm.select_object.tag.Contains("Unit"))
        {
            Unit unit = g.gmm.select_object.GetComponent<Unit>();

            if (!is_moved && !unit.is_moving && move_start_cell != move_cur_cell)
            {
                is_moved = true;
                unit.setMoveMode();
            }

            if (unit.is_moving)
            {
                // Same cell-change guard as for buildings.
                if (move_cur_cell.x - object_cell_gap.x != unit.move_cell_pos.x || move_cur_cell.y - object_cell_gap.y != unit.move_cell_pos.y)
                {
                    unit.moveUnit(new Vector2(move_cur_cell.x - object_cell_gap.x, move_cur_cell.y - object_cell_gap.y));
                    unit.areaCheck();
                }
            }
        }
    }

    private void objectMoveEnded()
    {
        is_object_move = false;
        // Dragging stops in every case, but the object leaves move mode only from a valid,
        // non-overlapping spot outside add_mode. Otherwise is_moved stays true.
        object_cell_gap = Vector2.zero;

        if (g.gmm.select_object.tag.Contains("Building"))
        {
            Building building = g.gmm.select_object.GetComponent<Building>();

            // An invalid spot keeps the building in move mode so it can be dragged again.
            if (building.impossible_area || building.overlab_cnt > 0) return;

            // 제조 장수선택 상태면 리턴, #BLDG_WORK.LOOP_SELECT
            if (g.gmm.add_mode)
            {
                return;
            }

            // 배치 이동 끝 
            is_moved = false;
            building.SendMessage("unsetMoveMode");
        }
        else if (g.gmm.select_object.tag.Contains("Unit"))
        {
            Unit unit = g.gmm.select_object.GetComponent<Unit>();

            if (unit.impossible_area || unit.overlab_cnt > 0) return;
            
            // 제조 장수선택 상태면 리턴, #BLDG_WORK.LOOP_SELECT
            if (g.gmm.add_mode)
            {
                return;
            }

            // 배치 이동 끝 
            is_moved = false;
            unit.SendMessage("unsetMoveMode");
        }
    }

    // 선택1
    public void selectObject(GameObject obj)
    {
        // Routes by tag. Objects tagged neither Building nor Unit are ignored.
        if (obj.tag.Contains("Building"))
        {
            g.bdm.selectBuilding(obj);
        }
        else if (obj.tag.Contains("Unit"))
        {
            g.unm.selectUnit(obj);
        }
    }

    // 선택2
    public void unSelectObject(GameObject obj)
    {
        // Same tag routing as selectObject.
        if (obj.tag.Contains("Building"))
        {
            g.bdm.unSelectBuilding(obj);
        }
        else if (obj.tag.Contains("Unit"))
        {
            g.unm.unSelectUnit(obj);
        }
    }

    public void objectSelectChecker()
    {
        // 선택한 건물값 갱신
        if (hit_obj == null)
        {
            hit_obj = g.gmm.hit.collider.gameObject;
        }

        if (hit_obj.tag.Contains("Building") || hit_obj.tag.Contains("Unit"))
        {
            // 지금 값과 선택한것이 같다면
            if (hit_obj == g.gmm.select_object)
            {
                if (hit_obj.tag.Contains("Building") && g.bdm.beforeSelectBuildingChecker(hit_obj))
                {
                    hit_obj = null;
                    return;
                }

                g.gmm.unSelectObject(g.gmm.select_object);
                g.gmm.before_select_object = null;
                g.gmm.select_object = null;
                g.gmm.is_object_move = false;
            }
            // 지정된 게 없다면
            else if (g.gmm.select_object == null)
            {
                if (hit_obj.tag.Contains("Building") && g.bdm.beforeSelectBuildingChecker(hit_obj))
                {
                    hit_obj = null;
                    return;
                }

                g.gmm.select_object = hit_obj;
                g.gmm.selectObject(g.gmm.select_object);
            }
            // 지정된 게 있다면
            else
            {
                if (hit_obj.tag.Contains("Building") && g.bdm.beforeSelectBuildingChecker(hit_obj))
                {
                    hit_obj = null;
                    return;
                }

                g.gmm.before_select_object = g.gmm.select_object;
                g.gmm.select_object = hit_obj;
                g.gmm.unSelectObject(g.gmm.before_select_object);
                g.gmm.selectObject(g.gmm.select_object);
                g.gmm.before_select_object = null;
            }
        }
        else
        {
            if (g.gmm.select_object == null)
            {
                hit_obj = null;
                return;
            }
            
            // 기존에 선택 된 것 unselect
            g.gmm.unSelectObject(g.gmm.select_object);
            g.gmm.before_select_object = null;
            g.gmm.select_object = null;
        }
        hit_obj = null;
    }

    /** After, 맵상 그리드 페이드 조절 메서드 */
    public void fadeInMapGrid()
    {
        // Killing earlier GridFade tweens keeps a running fade-out from fighting this fade-in.
        DOTween.Kill("GridFade");
        for (int i = 0; i < _mapGridLineMat.Count; i++)
        {
            _mapGridLineMat[i].DOFade(1.0f, g.gmm.bldg_tween_time * 1.5f).SetId("GridFade");
        }
    }

    public void fadeOutMapGrid()
    {
        // Same kill-then-tween pattern as fadeInMapGrid, with target alpha 0.
        DOTween.Kill("GridFade");
        for (int i = 0; i < _mapGridLineMat.Count; i++)
        {
            _mapGridLineMat[i].DOFade(0f, g.gmm.bldg_tween_time * 1.5f).SetId("GridFade");
        }
    }

    private void cameraMove(Vector2 move_vec)
    {
        // Pan bounds grow as the view zooms in. At size 17 they are 0, so the camera stays
        // centred; at size 4 they are 18.2 across and 13 vertically. Movement is opposite to the
        // drag and scaled by size/max. At size 8.5 with move_speed 0.05, a 10-pixel drag shifts x
        // by 0.25.
        from_center_x = (max_camera_size - _mainCamera.orthographicSize) * 1.4f;
        from_center_y = max_camera_size - _mainCamera.orthographicSize;
        camera_speed_calc = _mainCamera.orthographicSize / max_camera_size;
        _mainCamera.transform.localPosition = new Vector3(Mathf.Clamp(_mainCamera.transform.localPosition.x - move_vec.x * camera_speed_calc * move_speed, -from_center_x, from_center_x), 
                                                          Mathf.Clamp(_mainCamera.transform.localPosition.y - move_vec.y * camera_speed_calc * move_speed, -from_center_y, from_center_y), 
                                                          0);
    }

    private void cameraZoom(float zoom_value)
    {
        zoom_speed = g.original_screen_size.x / 640;
        // At or below the minimum, speed drops to a fifth, so zooming past the limit feels
        // resistant. The clamp allows an overshoot down to 3, which is later eased back.
        if (_mainCamera.orthographicSize <= min_camera_size)
        {
            zoom_speed = zoom_speed / 5;
        }
        // With zoom_value 20, speed 2 and a 0.016 s frame, the size drops by 0.64.
        _mainCamera.orthographicSize = Mathf.Clamp(_mainCamera.orthographicSize - (zoom_value * (zoom_speed) * Time.smoothDeltaTime), min_camera_size - 1, max_camera_size);
    }

    public IEnumerator cameraZoomFocus(float end_size)
    {
        // Each frame closes 5 * dt of the remaining gap, about 8% at 60 fps, until the gap is
        // within 0.01.
        float zoom_gap = end_size - _mainCamera.orthographicSize;
        while (Mathf.Abs(zoom_gap) > 0.01f)
        {
            zoom_gap = end_size - _mainCamera.orthographicSize;
            _mainCamera.orthographicSize = _mainCamera.orthographicSize + (zoom_gap * 5f * Time.smoothDeltaTime);
            yield return null;
        }
    }

    // 관성 : 무빙
    public IEnumerator cameraMoveInteria(Vector2 move_vec)
    {
        // Speed decays by 0.8 per frame until both axes are at or below 1 pixel. A start of 10
        // pixels makes 11 steps.
        while (Mathf.Abs(move_vec.x) > 1 || Mathf.Abs(move_vec.y) > 1)
        {
            move_vec = new Vector2(move_vec.x * 0.8f, move_vec.y * 0.8f);
            cameraMove(move_vec);
            yield return null;
        }
    }

    // 관성 : 줌
    private IEnumerator cameraZoomInteria(float zoom_value)
    {
        // Decays by 0.6 per frame until at or below 0.01.
        while (Mathf.Abs(zoom_value) > 0.01f)
        {
            zoom_value = zoom_value * 0.6f;
            cameraZoom(zoom_value);
            yield return null;
        }
    }

    private IEnumerator cameraMoveLimit()
    {
        // 가로 : 반지름 * 1.4, 세로 : 반지름
        float from_center_x = (max_camera_size - _mainCamera.orthographicSize) * 1.4f;
        float from_center_y = max_camera_size - _mainCamera.orthographicSize;
        float gap_x = 0;
        float gap_y = 0;
        if (_mainCamera.transform.localPosition.x < -from_center_x)
        {
            gap_x = _mainCamera.transform.localPosition.x + from_center_x;
        }
        if (_mainCamera.transform.localPosition.x > from_center_x)
        {
            gap_x = _mainCamera.transform.localPosition.x - from_center_x;
        }
        if (_mainCamera.transform.localPosition.y < -from_center_y)
        {
            gap_y = _mainCamera.transform.localPosition.y + from_center_y;
        }
        if (_mainCamera.transform.localPosition.y > from_center_y)
        {
            gap_y = _mainCamera.transform.localPosition.y - from_center_y;
        }
        Vector2 gap_vec = new Vector2(gap_x, gap_y);
        _mainCamera.transform.localPosition = new Vector3(_mainCamera.transform.localPosition.x - gap_vec.x, _mainCamera.transform.localPosition.y - gap_vec.y);
        yield return null;
    }

    // 서브 카메라 조정
    IEnumerator ResizeSubCamera()
    {
        // Each frame, world position and orthographic size are copied so both cameras render the
        // same view.
        while(_buildingCamera.gameObject != null)
        {
            // 위치 이동 체크
            if(_mainCamera.transform.position != _buildingCamera.transform.position)
            {
                _buildingCamera.transform.position = _mainCamera.transform.position;
            }

            // 줌 체크
            if(_mainCamera.orthographicSize != _buildingCamera.orthographicSize)
            {
                _buildingCamera.orthographicSize = _mainCamera.orthographicSize;
            }
            yield return null;
        }
    }
}
